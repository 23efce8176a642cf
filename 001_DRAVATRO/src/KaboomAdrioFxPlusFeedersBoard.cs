using System;
using System.Collections.Generic;
using DRAVATRO;
using UnityEngine;
using KaboomAdrioFxPlusFourFeedersDllWrapper;

/// <summary>
/// What the multi-feeder boards (KaboomAdrioFxPlusTwoFeeders, KaboomAdrioFxPlusFourFeeders) have in
/// common: the operator keypad, the coin counters and the ticket feeders, whose per-feeder logic is
/// KaboomTicketFeeder's (the four-feeder library's calls; the game numbers the feeders from 0, the
/// board from 1). They are plain classes, not scene objects: KaboomManager starts them, updates
/// them every frame and closes them when the application quits.
/// The library may call back from its own thread, so the board callbacks only queue their events
/// under m_EventLock; Update hands them to the listeners.
/// </summary>
public abstract class KaboomAdrioFxPlusFeedersBoard
{
    public delegate void OnKeyEvent(KaboomButton.Button aun16Button);
    public delegate void OnCoinEvent(UInt16 aUn16CoinCount1, UInt16 aUn16CoinCount2, UInt16 aUn16CoinCount3, UInt16 aUn16CoinCount4);
    public delegate void OnFeederErrorEvent();
    public delegate void OnFeederEmptyEvent();

    /// <summary>
    /// This gates only the delivery of the empty and error notifications; they stay pending (and
    /// hold back that feeder) until it is true.
    /// </summary>
    public bool SetFeederEvents { set { mb_OnFeederEvents = value; } }

    protected KaboomAdrioFxPlusFeedersBoard(int i_FeederCount)
    {
        mb_Ready = false;
        mb_OnFeederEvents = true;
        m_Feeders = new KaboomTicketFeeder[i_FeederCount];
        for (int i = 0; i < i_FeederCount; ++i)
        {
            m_Feeders[i] = new KaboomTicketFeeder((UInt16)(i + 1));
        }
    }

    #region Life cycle

    public void Start()
    {
        if (mb_Ready)
        {
            return;
        }

        if ((OpenSerialPort() == false) || (OpenBoard(mi_SerialPort) == false))
        {
            return;
        }

        mb_Ready = true;
        for (int i = 0; i < m_Feeders.Length; ++i)
        {
            m_Feeders[i].m_Ready = true;
            m_Feeders[i].ResetTicketFeeder(true);
        }
    }

    public void Update()
    {
        if (mb_Ready == false)
        {
            return;
        }

        // A queue is emptied only once someone listens, as on the Plus board.
        lock (m_EventLock)
        {
            if ((m_OnKeyEvent != null) && (m_ButtonEvents.Count != 0))
            {
                m_PendingButtons.AddRange(m_ButtonEvents);
                m_ButtonEvents.Clear();
            }
            if ((m_OnCoinEvent != null) && (m_CoinEvents.Count != 0))
            {
                m_PendingCoins.AddRange(m_CoinEvents);
                m_CoinEvents.Clear();
            }
            TakeBoardEvents();
        }
        for (int i = 0; i < m_PendingButtons.Count; ++i)
        {
            m_OnKeyEvent(m_PendingButtons[i]);
        }
        m_PendingButtons.Clear();
        for (int i = 0; i < m_PendingCoins.Count; ++i)
        {
            m_OnCoinEvent(m_PendingCoins[i][0], m_PendingCoins[i][1], m_PendingCoins[i][2], m_PendingCoins[i][3]);
        }
        m_PendingCoins.Clear();
        SendBoardEvents();

        if (mb_ResetCoins)
        {
            ResetCoins();
        }

        UpdateOutputs();

        UInt16 l_TicketValue = GetTicketValue();
        for (int i = 0; i < m_Feeders.Length; ++i)
        {
            m_Feeders[i].Update(Time.deltaTime, l_TicketValue);
        }

        // One notification per feeder and frame, empty before error.
        if (mb_OnFeederEvents)
        {
            for (int i = 0; i < m_Feeders.Length; ++i)
            {
                SendFeederEvent(m_Feeders[i]);
            }
        }

        UpdateFeederTasks();
    }

    public void OnApplicationQuit()
    {
        CloseLib();
    }

    protected void CloseLib()
    {
        // Only a board that was opened is touched; the second call does nothing.
        if (mb_Ready)
        {
            CloseBoard();
            mb_Ready = false;
            for (int i = 0; i < m_Feeders.Length; ++i)
            {
                m_Feeders[i].m_Ready = false;
            }
        }
    }

    /// <summary>
    /// Tries the serial ports in turn until InitLib answers on one, which is then mi_SerialPort.
    /// </summary>
    private bool OpenSerialPort()
    {
        bool lb_Open = false;
        mi_SerialPort = (Application.platform == RuntimePlatform.LinuxPlayer) ? -1 : SERIAL_PORT_MIN;
        do
        {
            // The pre-increment makes the first port tried one above the start value (0 on Linux,
            // 3 elsewhere); the loop stops at the first port that opens.
            lb_Open = InitLib(++mi_SerialPort);
        } while ((mi_SerialPort != SERIAL_PORT_MAX) && (lb_Open == false));
        return lb_Open;
    }

    /// <summary>
    /// Opens the board's first library on the serial port; true when it answers there.
    /// </summary>
    protected abstract bool InitLib(int i_SerialPort);

    /// <summary>
    /// The rest of the start once InitLib answered on i_SerialPort, coin counters reset
    /// (ResetCoins) included. On failure every library opened is closed again and false returned.
    /// </summary>
    protected abstract bool OpenBoard(int i_SerialPort);

    /// <summary>
    /// Switches the outputs off, stops the feeders (CloseFeeders) and closes the libraries.
    /// </summary>
    protected abstract void CloseBoard();

    /// <summary>
    /// Called under m_EventLock when Update takes the queued events.
    /// </summary>
    protected virtual void TakeBoardEvents()
    {
    }

    /// <summary>
    /// Called by Update after the key and coin events were sent, for the board's own events.
    /// </summary>
    protected virtual void SendBoardEvents()
    {
    }

    /// <summary>
    /// Called by Update before the feeders are updated.
    /// </summary>
    protected virtual void UpdateOutputs()
    {
    }

    /// <summary>
    /// Called by Update last, after the feeder notifications.
    /// </summary>
    protected virtual void UpdateFeederTasks()
    {
    }

    #endregion

    #region Callbacks registration

    public void RegisterOnKeyboardEventCallback(OnKeyEvent ao_Event)
    {
        m_OnKeyEvent += ao_Event;
    }

    public void UnregisterOnKeyboardEventCallback(OnKeyEvent ao_Event)
    {
        m_OnKeyEvent -= ao_Event;
    }

    public void RegisterOnCoinEventCallback(OnCoinEvent ao_Event)
    {
        m_OnCoinEvent += ao_Event;
    }

    public void UnregisterOnCoinEventCallback(OnCoinEvent ao_Event)
    {
        m_OnCoinEvent -= ao_Event;
    }

    public void RegisterOnFeederErrorEventCallback(OnFeederErrorEvent ao_Event)
    {
        m_OnFeederErrorEvent += ao_Event;
    }

    public void UnregisterOnFeederErrorEventCallback(OnFeederErrorEvent ao_Event)
    {
        m_OnFeederErrorEvent -= ao_Event;
    }

    public void RegisterOnFeederEmptyEventCallback(OnFeederEmptyEvent ao_Event)
    {
        m_OnFeederEmptyEvent += ao_Event;
    }

    public void UnregisterOnFeederEmptyEventCallback(OnFeederEmptyEvent ao_Event)
    {
        m_OnFeederEmptyEvent -= ao_Event;
    }

    #endregion

    #region Board callbacks

    /// <summary>
    /// The state of the four keypad keys: a key that changed since the last call is queued as a
    /// press when it is now down and as a release when it is now up.
    /// </summary>
    protected void SetKeypadState(bool ab_Operator, bool ab_Down, bool ab_Up, bool ab_Select)
    {
        lock (m_EventLock)
        {
            AddButtonEvent(ref mb_KeyOperator, ab_Operator, KaboomButton.Button.BUTTON_OPERATOR_PRESS, KaboomButton.Button.BUTTON_OPERATOR_RELEASE);
            AddButtonEvent(ref mb_KeyDown, ab_Down, KaboomButton.Button.BUTTON_DOWN_PRESS, KaboomButton.Button.BUTTON_DOWN_RELEASE);
            AddButtonEvent(ref mb_KeyUp, ab_Up, KaboomButton.Button.BUTTON_UP_PRESS, KaboomButton.Button.BUTTON_UP_RELEASE);
            AddButtonEvent(ref mb_KeySelect, ab_Select, KaboomButton.Button.BUTTON_SELECT_PRESS, KaboomButton.Button.BUTTON_SELECT_RELEASE);
        }
    }

    private void AddButtonEvent(ref bool ab_Before, bool ab_Now, KaboomButton.Button i_Press, KaboomButton.Button i_Release)
    {
        if (ab_Before != ab_Now)
        {
            m_ButtonEvents.Add(ab_Now ? i_Press : i_Release);
            ab_Before = ab_Now;
        }
    }

    /// <summary>
    /// Absolute counters of up to four coin inputs. The change of each since the last call is
    /// queued as one coin event (the inputs not given count 0); counts above 32000 get the counters
    /// reset from Update.
    /// </summary>
    protected void SetCoinCounts(UInt16[] i_Counts)
    {
        lock (m_EventLock)
        {
            UInt16[] l_Diff = new UInt16[COIN_COUNTER_COUNT];
            bool lb_Changed = false;
            for (int i = 0; i < i_Counts.Length; ++i)
            {
                l_Diff[i] = (UInt16)(i_Counts[i] - m_PreviousCoins[i]);
                m_PreviousCoins[i] = i_Counts[i];
                lb_Changed |= (l_Diff[i] != 0);
                mb_ResetCoins |= (i_Counts[i] > 32000);
            }
            if (lb_Changed)
            {
                m_CoinEvents.Add(l_Diff);
            }
        }
    }

    protected bool ResetCoins()
    {
        lock (m_EventLock)
        {
            mb_ResetCoins = false;
            Array.Clear(m_PreviousCoins, 0, m_PreviousCoins.Length);
        }
        return ResetCoinCounters();
    }

    /// <summary>
    /// Resets the coin counters on the board; true when the library accepted it.
    /// </summary>
    protected abstract bool ResetCoinCounters();

    #endregion

    #region Feeders

    public bool IsTicketFeederBusy()
    {
        bool lb_Busy = false;
        for (int i = 0; i < m_Feeders.Length; ++i)
        {
            lb_Busy |= m_Feeders[i].IsBusy;
        }
        return lb_Busy;
    }

    /// <summary>
    /// True when any feeder is empty or faulted. Each feeder is asked, so all their states are
    /// fresh afterwards.
    /// </summary>
    public bool IsTicketFeederEmpty()
    {
        bool lb_Empty = false;
        for (int i = 0; i < m_Feeders.Length; ++i)
        {
            lb_Empty |= m_Feeders[i].IsTicketFeederEmpty();
        }
        return lb_Empty;
    }

    public bool ResetTicketFeeder(bool ab_FullReset = true)
    {
        bool lb_Ok = true;
        for (int i = 0; i < m_Feeders.Length; ++i)
        {
            lb_Ok &= m_Feeders[i].ResetTicketFeeder(ab_FullReset);
        }
        return lb_Ok;
    }

    /// <summary>
    /// Stops every feeder of the board (one bit a feeder) and closes the four-feeder library.
    /// </summary>
    protected void CloseFeeders()
    {
        KaboomAdrioFxPlusFourFeedersDll.AdrioRstTicketFeederCntTy l_Feeders = new KaboomAdrioFxPlusFourFeedersDll.AdrioRstTicketFeederCntTy();
        l_Feeders.un16AllFeeder = (UInt16)((1 << m_Feeders.Length) - 1);
        KaboomAdrioFxPlusFourFeedersDll.ResetTicketFeederAdrio5(l_Feeders);
        KaboomAdrioFxPlusFourFeedersDll.CloseLib();
    }

    /// <summary>
    /// Raised for a feeder found empty, before its error (one of the two per feeder and frame).
    /// </summary>
    protected virtual void SendFeederEmptyEvent()
    {
        if (m_OnFeederEmptyEvent != null)
        {
            m_OnFeederEmptyEvent();
        }
    }

    private void SendFeederEvent(KaboomTicketFeeder i_Feeder)
    {
        if (i_Feeder.TakeEmptyEvent())
        {
            SendFeederEmptyEvent();
        }
        else if (i_Feeder.TakeErrorEvent())
        {
            if (m_OnFeederErrorEvent != null)
            {
                m_OnFeederErrorEvent();
            }
        }
    }

    protected UInt16 GetTicketValue()
    {
        // Clamped to TICKET_1..TICKET_2, so the divisions by it never use zero.
        UInt16 l_ticketValue = (UInt16)Singleton<OperatorMenu>.Instance.TicketValue;
        if (l_ticketValue < (UInt16)OperatorMenu.EOptionState.TICKET_1)
        {
            l_ticketValue = (UInt16)OperatorMenu.EOptionState.TICKET_1;
        }
        else if (l_ticketValue > (UInt16)OperatorMenu.EOptionState.TICKET_2)
        {
            l_ticketValue = (UInt16)OperatorMenu.EOptionState.TICKET_2;
        }
        return l_ticketValue;
    }

    #endregion

    // PRIVATE VARIABLES

    private const int SERIAL_PORT_MIN = 2;
    private const int SERIAL_PORT_MAX = 19;
    private const int COIN_COUNTER_COUNT = 4;

    protected Boolean mb_Ready;
    private int mi_SerialPort;
    private Boolean mb_OnFeederEvents;

    // Feeder i of the game is feeder i + 1 of the board.
    private protected KaboomTicketFeeder[] m_Feeders;

    private event OnKeyEvent m_OnKeyEvent;
    private event OnCoinEvent m_OnCoinEvent;
    private event OnFeederErrorEvent m_OnFeederErrorEvent;
    private event OnFeederEmptyEvent m_OnFeederEmptyEvent;

    // Filled by the board callbacks, emptied by Update; guarded by m_EventLock.
    protected readonly object m_EventLock = new object();
    private Boolean mb_KeyOperator;
    private Boolean mb_KeyDown;
    private Boolean mb_KeyUp;
    private Boolean mb_KeySelect;
    private UInt16[] m_PreviousCoins = new UInt16[COIN_COUNTER_COUNT];
    private Boolean mb_ResetCoins;
    private List<KaboomButton.Button> m_ButtonEvents = new List<KaboomButton.Button>();
    private List<UInt16[]> m_CoinEvents = new List<UInt16[]>();
    private List<KaboomButton.Button> m_PendingButtons = new List<KaboomButton.Button>();
    private List<UInt16[]> m_PendingCoins = new List<UInt16[]>();
}
