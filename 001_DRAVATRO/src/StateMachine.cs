using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A small finite-state machine keyed by int (callers cast their own enums). Each state may have
/// LOAD (on entering), UPDATE (each OnUpdate while current) and UNLOAD (on leaving) callbacks.
/// </summary>
public class StateMachine
{
    #region Public Types

    public enum CallbackType
    {
        LOAD,
        UPDATE,
        UNLOAD,
    }

    #endregion

    #region Private Fields

    private const int NO_STATE = -1;

    private readonly Dictionary<int, Action[]> m_States = new Dictionary<int, Action[]>();
    private bool m_HasState = false;

    #endregion

    #region Public Properties

    /// <summary>
    /// The state entered last; -1 before the first SetState.
    /// </summary>
    public int CurrentState { get; private set; }

    /// <summary>
    /// The state left by the last transition, already set when the new state's LOAD runs; -1 when
    /// the first state was entered.
    /// </summary>
    public int PreviousState { get; private set; }

    #endregion

    #region Public Methods

    public StateMachine()
    {
        CurrentState = NO_STATE;
        PreviousState = NO_STATE;
    }

    public void AddState(int i_State)
    {
        if (!m_States.ContainsKey(i_State))
        {
            m_States.Add(i_State, new Action[Enum.GetValues(typeof(CallbackType)).Length]);
        }
    }

    /// <summary>
    /// Several callbacks of one type run in the order they were added.
    /// </summary>
    public void AddCallback(int i_State, CallbackType i_Type, Action i_Callback)
    {
        AddState(i_State);
        m_States[i_State][(int)i_Type] += i_Callback;
    }

    /// <summary>
    /// Leaves the current state (UNLOAD) and enters i_State (LOAD). Asking for the current state
    /// does nothing. May be called from inside a callback, a LOAD included: the nested transition
    /// runs at once.
    /// </summary>
    public void SetState(int i_State)
    {
        if (m_HasState && i_State == CurrentState)
        {
            return;
        }

        ChangeState(i_State);
    }

    /// <summary>
    /// As SetState, but the current state is left and entered again too.
    /// </summary>
    public void ForceSetState(int i_State)
    {
        ChangeState(i_State);
    }

    /// <summary>
    /// Runs the current state's UPDATE callbacks.
    /// </summary>
    public void OnUpdate()
    {
        if (m_HasState)
        {
            Run(CurrentState, CallbackType.UPDATE);
        }
    }

    #endregion

    #region Private Methods

    private void ChangeState(int i_State)
    {
        if (!m_States.ContainsKey(i_State))
        {
            Debug.LogError(string.Format("StateMachine: state {0} was never added.", i_State));
            return;
        }

        if (m_HasState)
        {
            Run(CurrentState, CallbackType.UNLOAD);
        }

        PreviousState = CurrentState;
        CurrentState = i_State;
        m_HasState = true;

        // Nothing follows LOAD, so a transition started inside it is the one that stands.
        Run(i_State, CallbackType.LOAD);
    }

    private void Run(int i_State, CallbackType i_Type)
    {
        Action[] l_Callbacks;
        if (m_States.TryGetValue(i_State, out l_Callbacks) && l_Callbacks[(int)i_Type] != null)
        {
            l_Callbacks[(int)i_Type]();
        }
    }

    #endregion
}
