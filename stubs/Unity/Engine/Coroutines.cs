// Stand-in for Unity's yield instructions: Coroutine, WaitForSeconds, WaitForEndOfFrame, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class YieldInstruction
    {
    }

    /// <summary>A running coroutine: a stack of iterators (a yielded IEnumerator runs nested) and what it waits for.</summary>
    public sealed partial class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal readonly string m_MethodName;
        internal bool m_Done;
        private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        private object m_Wait;
        private int m_ReadyFrame;
        private double m_ResumeTime;

        internal Coroutine(MonoBehaviour i_Owner, IEnumerator i_Root, string i_MethodName)
        {
            m_Owner = i_Owner;
            m_Root = i_Root;
            m_MethodName = i_MethodName;
            m_Stack.Push(i_Root);
        }

        internal bool IsReady(bool i_EndOfFrame)
        {
            if (m_Owner.m_Destroyed || !m_Owner.gameObject.activeInHierarchy)
            {
                m_Done = true;
                return false;
            }
            switch (m_Wait)
            {
                case WaitForEndOfFrame:
                    return i_EndOfFrame && Time.frameCount >= m_ReadyFrame;
                case Coroutine l_Other:
                    return !i_EndOfFrame && l_Other.m_Done;
                case AsyncOperation l_Op:
                    return !i_EndOfFrame && l_Op.isDone;
                case WaitForSeconds:
                    return !i_EndOfFrame && Time.frameCount >= m_ReadyFrame && Time.s_Time + 1e-5 >= m_ResumeTime;
                default:
                    return !i_EndOfFrame && Time.frameCount >= m_ReadyFrame;
            }
        }

        /// <summary>Runs the coroutine to its next yield; an exception ends it and is logged.</summary>
        internal void Step()
        {
            while (!m_Done)
            {
                if (m_Stack.Count == 0)
                {
                    m_Done = true;
                    foreach (Coroutine l_Waiter in UnityHost.s_Coroutines.ToArray())
                    {
                        if (l_Waiter.m_Wait == this && !l_Waiter.m_Done && l_Waiter.IsReady(false))
                        {
                            l_Waiter.Step();
                        }
                    }
                    return;
                }
                IEnumerator l_Top = m_Stack.Peek();
                bool l_More;
                try
                {
                    l_More = l_Top.MoveNext();
                }
                catch (Exception e)
                {
                    m_Done = true;
                    Debug.LogException(e);
                    return;
                }
                if (!l_More)
                {
                    m_Stack.Pop();
                    continue;
                }
                object l_Yield = l_Top.Current;
                if (l_Yield is IEnumerator l_Nested)
                {
                    m_Stack.Push(l_Nested);
                    continue;
                }
                m_Wait = l_Yield;
                m_ReadyFrame = Time.frameCount + 1;
                if (l_Yield is WaitForEndOfFrame)
                {
                    m_ReadyFrame = UnityHost.s_EndOfFrameReached ? Time.frameCount + 1 : Time.frameCount;
                }
                else if (l_Yield is WaitForSeconds l_Seconds)
                {
                    m_ResumeTime = Time.s_Time + l_Seconds.m_Seconds;
                }
                return;
            }
        }
    }

    /// <summary>Waits this many seconds of scaled time (an instance may be yielded again).</summary>
    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A scene load that completes on a later frame, when it loads the scene.</summary>
    public partial class AsyncOperation : YieldInstruction
    {
        private readonly int m_StartFrame = Time.frameCount;
        private readonly Action m_Load;

        internal AsyncOperation(Action i_Load)
        {
            m_Load = i_Load;
        }

        public bool isDone { get; private set; }

        /// <summary>
        /// Until the load completes, this stub reports a fixed 0.9, whereas Unity's progress rises
        /// from 0 as the scene loads.
        /// </summary>
        public float progress => isDone ? 1f : 0.9f;

        internal void TryComplete()
        {
            // In this stub the operation finishes on the first frame after it was created; in
            // Unity a load takes as many frames as the scene needs.
            if (Time.frameCount > m_StartFrame)
            {
                isDone = true;
                UnityHost.s_Operations.Remove(this);
                m_Load();
            }
        }
    }
}
