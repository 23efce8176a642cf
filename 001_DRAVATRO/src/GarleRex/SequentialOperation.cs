/*
 * Walks a list in order across update ticks, running Operation on each item while Condition holds,
 * and raises SequenceCompleted at the end. The constructor registers CheckSequence with the
 * UpdateManager singleton on dispatcher ELEVENTH. On completion it unregisters and disposes
 * itself; calling Dispose earlier stops the walk. m_Index persists between ticks, so a false
 * Condition pauses on that item until a later check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarleRex
{
    public class SequentialOperation<T> : IDisposable
    {
        #region Public Properties

        public event Action SequenceCompleted;

        // -----------------------------------------------------------------------
        public Func<T, int, bool> Condition { set; get; }

        // -----------------------------------------------------------------------
        public Action<T, int> Operation { set; get; }

        #endregion

        #region Private Fields

        private List<T> m_List;

        private int
            m_Index,
            m_Interval, m_FrameCount,
            m_MaximumPerCheck;

        #endregion

        #region Public Methods

        public SequentialOperation( 
            List<T> i_List,
            Func<T, int, bool> i_Condition, Action<T, int> i_Operation,
            int i_Interval = 1, int i_MaximumPerCheck = int.MaxValue )
        {
            m_List = i_List;

            Condition = i_Condition;
            Operation = i_Operation;

            // Both values are clamped to at least 1: an interval of 0 runs every tick, and a cap
            // of 0 still allows one operation.
            m_Interval = Mathf.Max(i_Interval, 1);
            m_MaximumPerCheck = Mathf.Max(i_MaximumPerCheck, 1);

            DRAVATRO.Singleton<UpdateManager>.Instance.RegisterListener(
                CheckSequence, UpdateManager.DispatcherId.ELEVENTH );
        }

        // -----------------------------------------------------------------------
        public void Dispose()
        {
            DRAVATRO.Singleton<UpdateManager>.Instance.UnregisterListener(
                CheckSequence, UpdateManager.DispatcherId.ELEVENTH );

            SequenceCompleted = null;
            m_List = null;
        }

        #endregion
        // #######################################################################
        #region Private Methods

        private void CheckSequence()
        {
            // With an interval of 3, the first two calls return and the third runs and resets the
            // counter.
            if (++m_FrameCount < m_Interval)
                return;

            else m_FrameCount = 0;

            if (m_List == null || Condition == null || Operation == null)
                return;

            int i_Total = m_List.Count;
            // An empty list, or one shorter than m_Index, leaves the listener registered but idle.
            if (i_Total <= 0 || m_Index >= i_Total)
                return;

            int i_Operations = 0;
            T i_Current = m_List[m_Index];
            while (Condition(i_Current, m_Index))
            {
                Operation(i_Current, m_Index++);

                // Hitting the cap resumes from m_Index later. With a cap of 2 on 5 items, a
                // Condition that stays true finishes on the third check.
                if (++i_Operations >= m_MaximumPerCheck && m_Index < i_Total)
                    return;

                else if (m_Index >= i_Total)
                {
                    DRAVATRO.Singleton<UpdateManager>.Instance.UnregisterListener(
                        CheckSequence, UpdateManager.DispatcherId.ELEVENTH );
                    
                    ActionExtensions.Call(SequenceCompleted);

                    // Dispose unregisters again and clears the event and the list.
                    Dispose();
                    return;
                }
                else i_Current = m_List[m_Index];
            }
        }

        #endregion
    }
}
