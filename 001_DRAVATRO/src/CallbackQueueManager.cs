using System;
using System.Collections.Generic;
using UnityEngine;
using DRAVATRO;

/// <summary>
/// A first-in first-out queue of deferred work. Each frame it runs, in order, the callbacks that
/// were queued before that frame's pass began; callbacks queued by a running callback wait for the
/// next frame.
/// </summary>
public class CallbackQueueManager : Singleton<CallbackQueueManager>
{
    #region Private Fields

    private readonly Queue<Action> m_Callbacks = new Queue<Action>();

    #endregion

    #region Public Methods

    public void RegisterCallback(Action i_Callback)
    {
        if (i_Callback != null)
        {
            m_Callbacks.Enqueue(i_Callback);
        }
    }

    #endregion

    #region Mono

    private void Update()
    {
        for (int l_Count = m_Callbacks.Count; l_Count > 0 && m_Callbacks.Count > 0; --l_Count)
        {
            Action l_Callback = m_Callbacks.Dequeue();

            // Work queued by an object destroyed since is dropped.
            UnityEngine.Object l_Target = l_Callback.Target as UnityEngine.Object;
            if (!ReferenceEquals(l_Target, null) && l_Target == null)
            {
                continue;
            }

            try
            {
                l_Callback();
            }
            catch (Exception l_Exception)
            {
                Debug.LogException(l_Exception);
            }
        }
    }

    #endregion
}
