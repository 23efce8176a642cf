/*
 * Warms every object pool and window before the attract menu, spread over frames behind a loading
 * window. Pools are handled in batches of up to ten: one frame fetches one object per pool, and
 * the next returns them to their pools and drops those pools from the list. Each listed window is
 * then added in one frame and removed in the next. When all are done, the state changes to
 * AttractMenuState. Ghost reads IsCurrent to skip its pool callbacks during this pass.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DRAVATRO;
using GarleRex;

public class PreLoadState : GameState
{
    public static bool IsCurrent => GameplayManager.Instance.CurrentState is PreLoadState;

    /// <summary>
    /// Maximum number of initializations per frame
    /// </summary>
    private const int OperationPerFrame = 10;

    private readonly List<GameObject> m_Instances;
    private readonly List<WindowID.ID> m_Windows;
    private RectTransform m_LoadingWindowTransform;
    private List<ObjectPool> m_ObjectPools;
    private int m_WindowIndex;
    private BaseWindow m_CurrentWindow;

    public PreLoadState()
    {
        m_Instances = new List<GameObject>();
        m_Windows = new List<WindowID.ID>
        {
            WindowID.ID.HUDWindow,
            WindowID.ID.TutorialPopup,
            WindowID.ID.BossFightWindow,
            WindowID.ID.ResultWindow,
            WindowID.ID.OperatorPopup,
            WindowID.ID.ErrorPopup,
        };
    }

    /// <summary>
    /// Used for both halves of a batch. With 23 pools the batches are 10, 10 and 3, each taking two
    /// frames.
    /// </summary>
    private int OperationCount => Mathf.Min(OperationPerFrame, m_ObjectPools.Count);

    #region GameState

    public override void OnEnter()
    {
        WindowManager.Instance.AddWindow(WindowID.ID.LoadingWindow, null);
        ((LoadingWindow)WindowManager.Instance.GetWindow(WindowID.ID.LoadingWindow)).EnableBG();
        m_LoadingWindowTransform = WindowManager.Instance.GetWindow(WindowID.ID.LoadingWindow).GetComponent<RectTransform>();
        m_ObjectPools = PoolManager.Instance.GetObjectPoolList();
    }

    public override void OnExecute()
    {
        if (m_Instances.Count > 0)
        {
            // Pool object instances during next frame when Awake/OnDestroy were executed
            m_Instances.ForEach(PoolManager.Instance.PoolObject);
            m_ObjectPools.RemoveRange(0, OperationCount);
            m_Instances.Clear();
            return;
        }

        // Instantiate objects 
        if (m_ObjectPools.Count > 0)
        {
            OperationCount.CreateList(Instantiate, m_Instances);
            return;
        }

        // Manage windows when everything else is loaded
        if (m_CurrentWindow != null)
        {
            // A window added in one frame is removed in the next, and only then does the index
            // advance.
            WindowManager.Instance.RemoveWindow(m_CurrentWindow);
            m_CurrentWindow = null;
            ++m_WindowIndex;
            return;
        }
        if (m_WindowIndex < m_Windows.Count)
        {
            var w_WindowID = m_Windows[m_WindowIndex];

            WindowManager.Instance.AddWindow(w_WindowID, null);
            m_CurrentWindow = WindowManager.Instance.GetWindow(w_WindowID);

            // Keep the loading window at the end so it stays in the front
            m_LoadingWindowTransform.SetSiblingIndex(int.MaxValue);
        }
        else
        {
            GameplayManager.Instance.ChangeState(new AttractMenuState());
        }
    }

    /// <summary>
    /// Fetches an instance from the pool manager using the prefab name of the pool at the given
    /// index.
    /// </summary>
    private GameObject Instantiate(int i_Index)
    {
        return PoolManager.Instance.GetObjectForType(m_ObjectPools[i_Index].m_Prefab.name, false);
    }
    
    public override void OnExit()
    {
        // Clears the pool list obtained in OnEnter so nothing stays queued.
        m_ObjectPools.Clear();
        
        WindowManager.Instance.RemoveWindow(WindowID.ID.LoadingWindow);
        LoadingWindow.m_IsActive = false;
    }

    #endregion
}
