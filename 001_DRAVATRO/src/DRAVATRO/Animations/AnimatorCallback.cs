/*
 * Sends a Unity message to a chosen object when a layer 0 Animator state, picked by its path in
 * the inspector, is entered, left, started, ended, or passes a normalized-time percentage. Awake
 * hashes each event's dotted state path once. Every Update reads the current and next state info.
 * UpdateStates then drops or marks Stopped the entries seen last frame, and UpdateStateInfo
 * re-adds or refreshes the still-active ones as Started or Playing with their old and new
 * normalized times. Each event is then tested against every tracked entry, and because entries are
 * structs held in lists, each changed copy is written back by index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DRAVATRO.Animations
{
    [RequireComponent(typeof(Animator))]
    public class AnimatorCallback : MonoBehaviour
    {
        /// <summary>
        /// One callback set up in the inspector: the state it watches (by path, hashed into
        /// m_StateHash at Awake), the kind of trigger, and the object whose m_Method is invoked.
        /// </summary>
        [Serializable]
        public struct AnimEvent
        {
            public enum EventType
            {
                Percentage, EnterState, ExitState, StartAnim, EndAnim
            }

            /// <summary>
            /// Layer name, then state names, joined with dots to form the full path whose hash the
            /// Animator reports as fullPathHash.
            /// </summary>
            public List<string> m_StatePath;
            public GameObject m_Object;
            public string m_Script, m_Method;
            /// <summary>
            /// Normalized-time target for Percentage events, where 1 is one full play of the clip;
            /// on looping states it is matched again in every cycle.
            /// </summary>
            public float m_Percentage;
            public string m_StateName;
            public int m_StateHash;
            public EventType m_EventType;

            /// <summary>
            /// DontRequireReceiver makes a missing method on m_Object be ignored instead of logging
            /// an error.
            /// </summary>
            public void SendMessage()
            {
                m_Object.SendMessage(m_Method, SendMessageOptions.DontRequireReceiver);
            }

            /// <summary>
            /// Example: ["Base Layer", "Run"] gives "Base Layer.Run"; a null list gives an empty
            /// string.
            /// </summary>
            public string GetFullPath()
            {
                string path = string.Empty;

                if (m_StatePath != null)
                {
                    // An empty list is filled as a Base Layer path ending with m_StateName, so for
                    // a base-layer state setting only the state name is enough.
                    if (m_StatePath.Count == 0)
                    {
                        m_StatePath = new List<string>();
                        m_StatePath.Add("Base Layer");
                        m_StatePath.Add(m_StateName);

                        m_StateName = m_StatePath[m_StatePath.Count - 1];
                    }

                    for (int i = 0; i < m_StatePath.Count; i++)
                    {
                        path += (i != 0 ? "." : string.Empty) + m_StatePath[i];
                    }
                }

                return path;
            }
        }

        /// <summary>
        /// Tracking for one Animator state: its hash, whether it loops, and its normalized time
        /// this frame and last, which ComparePercentage uses as the window (previous, current].
        /// </summary>
        public struct StateInfo
        {
            /// <summary>
            /// Started on the first frame a state is seen, Playing while it stays current or next,
            /// Stopped on the frame after it drops out, and Ended once an EndAnim event has fired
            /// for it.
            /// </summary>
            public enum State
            {
                Started, Playing, Ended, Stopped
            }

            public int m_Hash;
            public bool m_Loop;
            public float m_NormalizedTime;
            public float m_PrevNormalizedTime;
            public State m_State;
        }

        public List<AnimEvent> m_Events = new List<AnimEvent>();
        public bool m_OrderItems;

        /// <summary>
        /// Current and next state hashes from the previous frame; UpdateStates uses them to tell
        /// which tracked entries were active.
        /// </summary>
        List<int> m_Hashes = new List<int>();
        /// <summary>
        /// Spare entries taken in UpdateStateInfo before a new one is created.
        /// </summary>
        List<StateInfo> m_Pool = new List<StateInfo>();
        /// <summary>
        /// Entries for states active this frame or on the previous one; events are matched against
        /// these.
        /// </summary>
        List<StateInfo> m_CurrentAnims = new List<StateInfo>();


        Animator m_Animator;
        AnimatorStateInfo m_CurrentStateInfo;
        AnimatorStateInfo m_NextStateInfo;

        private void Awake()
        {
            m_Animator = GetComponent<Animator>();

            // Hashes are computed once here, so paths changed in the inspector after Awake are not
            // picked up.
            for (int i = 0; i < m_Events.Count; i++)
            {
                AnimEvent evt = m_Events[i];
                evt.m_StateHash = Animator.StringToHash(m_Events[i].GetFullPath());
                m_Events[i] = evt;
            }
        }

        private void Update()
        {
            // update the animator info
            m_CurrentStateInfo = m_Animator.GetCurrentAnimatorStateInfo(0);
            m_NextStateInfo = m_Animator.GetNextAnimatorStateInfo(0);

            // Only layer 0 is read, so events on states of other layers never match.
            int currentHash = m_CurrentStateInfo.fullPathHash;
            int nextHash = m_NextStateInfo.fullPathHash;

            // UpdateStates must run first: it marks last frame's entries Stopped, and
            // UpdateStateInfo then turns the ones still active back to Playing, leaving Stopped
            // only on states that really left.
            UpdateStates(currentHash, nextHash);

            UpdateStateInfo(m_CurrentStateInfo);
            UpdateStateInfo(m_NextStateInfo);


            for (int i = 0, c = m_Events.Count; i < c; i++)
            {
                AnimEvent evt = m_Events[i];

                for (int j = 0, k = m_CurrentAnims.Count; j < k; j++)
                {
                    StateInfo info = m_CurrentAnims[j];

                    // Each event is checked against every entry with its hash, current or
                    // transitioning, so during a transition events of both states can fire.
                    if (evt.m_StateHash == info.m_Hash)
                    {
                        switch (evt.m_EventType)
                        {
                            case AnimEvent.EventType.Percentage:
                                {
                                    if (ComparePercentage(evt.m_Percentage, info))
                                    {
                                        evt.SendMessage();
                                    }
                                }
                                break;
                            case AnimEvent.EventType.StartAnim:
                                {
                                    // A target of 0 passes on a frame whose normalized time is
                                    // exactly 0, because UpdateStateInfo then sets the previous
                                    // time to -1.
                                    if (ComparePercentage(0, info))
                                    {
                                        evt.SendMessage();
                                    }
                                }
                                break;
                            case AnimEvent.EventType.EndAnim:
                                {
                                    // Besides crossing 1, this also fires when the state is
                                    // Stopped (left mid-play) or already Ended.
                                    if (ComparePercentage(1f, info) || info.m_State == StateInfo.State.Stopped || info.m_State == StateInfo.State.Ended)
                                    {
                                        // A Stopped entry keeps Stopped so that ExitState events
                                        // tested later for it still fire.
                                        if (info.m_State != StateInfo.State.Stopped)
                                            info.m_State = StateInfo.State.Ended;
                                        evt.SendMessage();
                                    }
                                }
                                break;
                            case AnimEvent.EventType.EnterState:
                                {
                                    if (info.m_State == StateInfo.State.Started)
                                    {
                                        evt.SendMessage();
                                    }
                                }
                                break;
                            case AnimEvent.EventType.ExitState:
                                {
                                    if (info.m_State == StateInfo.State.Stopped)
                                    {
                                        evt.SendMessage();
                                    }
                                }
                                break;
                        }
                    }

                    // StateInfo is a struct, so the copy is stored back to keep the Ended mark for
                    // later events and frames.
                    m_CurrentAnims[j] = info;
                }

                m_Events[i] = evt;
            }
        }

        void UpdateStates(int i_CurrentHash, int i_NextHash)
        {
            // Walks backwards so RemoveAt does not shift entries still to be visited.
            for (int i = m_CurrentAnims.Count - 1; i >= 0; i--)
            {
                // Stopped entries have had their one frame to fire ExitState, and Ended ones theirs
                // to fire EndAnim, so they are dropped; an Ended state still playing (a non-looping
                // state held on its last frame) is kept, so it is not entered and ended again.
                if (m_CurrentAnims[i].m_State == StateInfo.State.Stopped || (m_CurrentAnims[i].m_State == StateInfo.State.Ended && m_CurrentAnims[i].m_Hash != i_CurrentHash && m_CurrentAnims[i].m_Hash != i_NextHash))
                {
                    m_CurrentAnims.RemoveAt(i);
                }
                else if (m_Hashes.Contains(m_CurrentAnims[i].m_Hash))
                {
                    // Every entry that was current or next last frame is marked Stopped here; if
                    // it is still active, UpdateStateInfo sets it to Playing this frame.
                    StateInfo newInfo = m_CurrentAnims[i];
                    newInfo.m_State = StateInfo.State.Stopped;
                    m_CurrentAnims[i] = newInfo;
                }
            }

            m_Hashes.Clear();

            // A zero hash, which the next state has when no transition is under way, is not
            // recorded.
            if (i_CurrentHash != 0)
                m_Hashes.Add(i_CurrentHash);
            if (i_NextHash != 0)
                m_Hashes.Add(i_NextHash);
        }

        /// <summary>
        /// Finds or adds the entry for one state and shifts its times. Example: frames at 0.4 then
        /// 0.55 leave previous 0.4 and current 0.55.
        /// </summary>
        void UpdateStateInfo(AnimatorStateInfo i_Info)
        {
            int index = -1;
            StateInfo info = new StateInfo();

            // Hash 0 means there is no state (the next state outside a transition), so nothing is
            // tracked.
            if (i_Info.fullPathHash != 0)
            {
                //if the anim is already in the list, get it, else pop a new one from the pool
                //if pool is empty, then instanciate

                for (int i = 0; i < m_CurrentAnims.Count; i++)
                {
                    if (m_CurrentAnims[i].m_Hash == i_Info.fullPathHash)
                    {
                        info = m_CurrentAnims[i];
                        index = i;
                        break;
                    }
                }

                // A state not tracked yet is new this frame and starts as Started.
                if (index == -1)
                {
                    if (m_Pool.Count > 0)
                    {
                        info = m_Pool[0];
                        m_Pool.RemoveAt(0);
                    }
                    else
                    {
                        info = new StateInfo();
                    }

                    info.m_Hash = i_Info.fullPathHash;
                    info.m_State = StateInfo.State.Started;
                    m_CurrentAnims.Add(info);
                    index = m_CurrentAnims.Count - 1;
                }
                else
                {
                    info.m_State = StateInfo.State.Playing;
                }

                if (i_Info.normalizedTime == 0)
                {
                    info.m_PrevNormalizedTime = -1;
                    info.m_NormalizedTime = 0;
                }
                else
                {
                    info.m_PrevNormalizedTime = info.m_NormalizedTime;
                    info.m_NormalizedTime = i_Info.normalizedTime;
                }

                // The loop flag decides in ComparePercentage whether the target is moved into the
                // current cycle.
                info.m_Loop = i_Info.loop;

                m_CurrentAnims[index] = info;
            }
        }

        /// <summary>
        /// True when the target lies in (previous, current]. For a looping state whose previous
        /// time is above 0, the target gets a whole cycle count added: targets that round to 1 or
        /// more use the previous time's cycle, others the current one. Example: previous 2.9,
        /// current 3.1; target 0.05 becomes 3.05 and target 1 becomes 3.0, both inside the window,
        /// whereas adding 3 to target 1 would give 4.0 and miss.
        /// </summary>
        bool ComparePercentage(float i_Percentage, StateInfo i_Info)
        {
            float currPercent = i_Percentage;

            if (i_Info.m_Loop && i_Info.m_PrevNormalizedTime > 0)
            {
                if (Mathf.Round(i_Percentage) >= 1f)
                {
                    currPercent = currPercent + Mathf.Floor(i_Info.m_PrevNormalizedTime);
                }
                else
                {
                    currPercent = currPercent + Mathf.Floor(i_Info.m_NormalizedTime);
                }
            }

            return (currPercent <= i_Info.m_NormalizedTime && currPercent > i_Info.m_PrevNormalizedTime);
        }
    }
}
