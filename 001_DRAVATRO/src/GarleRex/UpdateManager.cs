using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarleRex
{
    /// <summary>
    /// Central frame dispatcher: listeners register on a dispatcher and are called once per frame,
    /// the Update-phase dispatchers from Update in the order of DispatcherId, the late ones from
    /// LateUpdate. Listeners run whatever Time.timeScale is.
    /// </summary>
    public class UpdateManager : DRAVATRO.Singleton<UpdateManager>
    {
        #region Public Types

        /// <summary>
        /// Dispatchers in the order they run within a frame.
        /// </summary>
        public enum DispatcherId
        {
            /// <summary>The default dispatcher, first in Update.</summary>
            Update,
            /// <summary>In Update, skipped while gameplay is paused (see IsGameplayPaused).</summary>
            GameplayPausable,
            /// <summary>Last of the Update phase, for work that follows the frame's updates.</summary>
            ELEVENTH,
            /// <summary>First in LateUpdate.</summary>
            LateUpdate,
            /// <summary>In LateUpdate, after LateUpdate.</summary>
            LATE,
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Asked once per frame before the GameplayPausable dispatcher runs; when it returns true that
        /// dispatcher is skipped. GameplayManager sets it (to its IsPaused). Null means never paused.
        /// </summary>
        public Func<bool> IsGameplayPaused { get; set; }

        #endregion

        #region Private Fields

        private readonly Dispatcher[] m_Dispatchers = CreateDispatchers();

        #endregion

        // #######################################################################
        #region Public Methods

        /// <summary>
        /// Registering a listener already registered on that dispatcher does nothing. A listener
        /// added during a dispatch first runs on the next dispatch.
        /// </summary>
        public void RegisterListener(Action i_Listener, DispatcherId i_Id = DispatcherId.Update)
        {
            m_Dispatchers[(int)i_Id].Add(i_Listener);
        }

        // -----------------------------------------------------------------------
        /// <summary>
        /// Unregistering a listener that is not registered does nothing. A listener removed during a
        /// dispatch is not called again, even later in that same dispatch.
        /// </summary>
        public void UnregisterListener(Action i_Listener, DispatcherId i_Id = DispatcherId.Update)
        {
            m_Dispatchers[(int)i_Id].Remove(i_Listener);
        }

        #endregion

        // #######################################################################
        #region Mono

        private void Update()
        {
            for (int i = 0; i < (int)DispatcherId.LateUpdate; ++i)
            {
                if (i == (int)DispatcherId.GameplayPausable && IsGameplayPaused != null && IsGameplayPaused())
                {
                    continue;
                }

                m_Dispatchers[i].Dispatch();
            }
        }

        // -----------------------------------------------------------------------
        private void LateUpdate()
        {
            for (int i = (int)DispatcherId.LateUpdate; i < m_Dispatchers.Length; ++i)
            {
                m_Dispatchers[i].Dispatch();
            }
        }

        #endregion

        // #######################################################################
        #region Private Methods

        private static Dispatcher[] CreateDispatchers()
        {
            Dispatcher[] l_Dispatchers = new Dispatcher[Enum.GetValues(typeof(DispatcherId)).Length];
            for (int i = 0; i < l_Dispatchers.Length; ++i)
            {
                l_Dispatchers[i] = new Dispatcher();
            }

            return l_Dispatchers;
        }

        #endregion

        // #######################################################################
        #region Private Types

        /// <summary>
        /// One list of listeners, dispatched over a snapshot so listeners may register and
        /// unregister (themselves or others) while it runs.
        /// </summary>
        private sealed class Dispatcher
        {
            private readonly List<Action> m_Listeners = new List<Action>();
            private readonly List<Action> m_Running = new List<Action>();

            public void Add(Action i_Listener)
            {
                if (i_Listener != null && !m_Listeners.Contains(i_Listener))
                {
                    m_Listeners.Add(i_Listener);
                }
            }

            public void Remove(Action i_Listener)
            {
                m_Listeners.Remove(i_Listener);
            }

            public void Dispatch()
            {
                m_Running.Clear();
                m_Running.AddRange(m_Listeners);

                for (int i = 0; i < m_Running.Count; ++i)
                {
                    Action l_Listener = m_Running[i];

                    if (!m_Listeners.Contains(l_Listener))
                    {
                        continue;
                    }

                    // A listener of a destroyed component is dropped rather than called.
                    UnityEngine.Object l_Target = l_Listener.Target as UnityEngine.Object;
                    if (!ReferenceEquals(l_Target, null) && l_Target == null)
                    {
                        m_Listeners.Remove(l_Listener);
                        continue;
                    }

                    try
                    {
                        l_Listener();
                    }
                    catch (Exception l_Exception)
                    {
                        // As Unity does for a failing Update, the error is logged and the frame
                        // goes on with the next listener.
                        Debug.LogException(l_Exception);
                    }
                }

                m_Running.Clear();
            }
        }

        #endregion
    }
}
