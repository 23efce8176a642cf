using System;
using System.Collections.Generic;
using DRAVATRO;
using UnityEngine;
using KaboomAdrioFxPlusFourFeedersDllWrapper;

/// <summary>
/// The four-feeder cabinet board ("Adrio5"): operator keypad, four coin doors, four ticket feeders
/// and the player button lights. It is a plain class, not a scene object: KaboomManager starts it,
/// updates it every frame and closes it. The game numbers the feeders 0 to 3, the board 1 to 4.
/// </summary>
public class KaboomAdrioFxPlusFourFeeders
{
    public delegate void OnKeyEvent(KaboomButton.Button aun16Button);
    public delegate void OnCoinEvent(UInt16 aUn16CoinCount1, UInt16 aUn16CoinCount2, UInt16 aUn16CoinCount3, UInt16 aUn16CoinCount4);
    public delegate void OnFeederErrorEvent();
    public delegate void OnFeederEmptyEvent();
    public delegate void OnFourFeedersEmptyEvent(bool b_Empty1, bool b_Empty2, bool b_Empty3, bool b_Empty4);
    public delegate void OnFourFeedersIsEmptyEvent(int iFeeder, bool b_Empty);

    public static KaboomAdrioFxPlusFourFeeders Instance
    {
        get
        {
            if (ms_Instance == null)
            {
                ms_Instance = new KaboomAdrioFxPlusFourFeeders();
            }
            return ms_Instance;
        }
    }

    /// <summary>
    /// This gates only the delivery of the empty and error notifications; they stay pending (and
    /// hold back that feeder) until it is true.
    /// </summary>
    public bool SetFeederEvents { set { mb_OnFeederEvents = value; } }

    private KaboomAdrioFxPlusFourFeeders()
    {
        mb_Ready = false;
        mb_OnFeederEvents = true;
        for (int i = 0; i < FEEDER_COUNT; ++i)
        {
            m_Feeders[i] = new KaboomTicketFeeder((UInt16)(i + 1));
        }
        m_KeyboardEventDelegate = new KaboomAdrioFxPlusFourFeedersDll.FuncAdrioKeyboardEvent(OnKeyboardEvent);
        m_CoinEventDelegate = new KaboomAdrioFxPlusFourFeedersDll.FuncAdrioCoinEvent(OnCoinCountEvent);
    }

    #region Life cycle

    public void Start()
    {
        KaboomAdrioFxPlusFourFeedersDll.KABOOM_DLL_ERROR l_eError = KaboomAdrioFxPlusFourFeedersDll.KABOOM_DLL_ERROR.NO_ERROR;
        if (mb_Ready)
        {
            return;
        }

        mi_SerialPort = (Application.platform == RuntimePlatform.LinuxPlayer) ? -1 : SERIAL_PORT_MIN;
        do
        {
            // The pre-increment makes the first port tried one above the start value (0 on Linux,
            // 3 elsewhere). Ticket and player-button events are not used: the feeders are polled
            // and the players use the keypad, so those callbacks are left out.
            l_eError = KaboomAdrioFxPlusFourFeedersDll.InitLib(++mi_SerialPort, m_KeyboardEventDelegate, m_CoinEventDelegate, null, null);
        } while ((mi_SerialPort != SERIAL_PORT_MAX) && (l_eError != KaboomAdrioFxPlusFourFeedersDll.KABOOM_DLL_ERROR.NO_ERROR));

        if (l_eError != KaboomAdrioFxPlusFourFeedersDll.KABOOM_DLL_ERROR.NO_ERROR)
        {
            return;
        }

        KaboomAdrioFxPlusFourFeedersDll.AdrioEventMaskTy_marshal l_EventMask = new KaboomAdrioFxPlusFourFeedersDll.AdrioEventMaskTy_marshal();
        l_EventMask.OperatorKeypadEvent = true;
        l_EventMask.CoinEvent = true;
        if ((KaboomAdrioFxPlusFourFeedersDll.SetEventMaskAdrio5(l_EventMask.get_AdrioRstTicketFeederCntTy()) != KaboomAdrioFxPlusFourFeedersDll.KABOOM_DLL_ERROR.NO_ERROR) || (ResetCoins() == false))
        {
            KaboomAdrioFxPlusFourFeedersDll.CloseLib();
            return;
        }

        mb_Ready = true;
        for (int i = 0; i < FEEDER_COUNT; ++i)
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

        // The library may call back from its own thread, so the queues are taken under the lock.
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

        if (mb_ResetCoins)
        {
            ResetCoins();
        }

        UInt16 l_TicketValue = GetTicketValue();
        for (int i = 0; i < FEEDER_COUNT; ++i)
        {
            m_Feeders[i].Update(Time.deltaTime, l_TicketValue);
        }

        // One notification per feeder and frame, empty before error.
        if (mb_OnFeederEvents)
        {
            for (int i = 0; i < FEEDER_COUNT; ++i)
            {
                if (m_Feeders[i].TakeEmptyEvent())
                {
                    if (m_OnFourFeedersEmptyEvent != null)
                    {
                        m_OnFourFeedersEmptyEvent(m_Feeders[0].WasFoundEmpty, m_Feeders[1].WasFoundEmpty, m_Feeders[2].WasFoundEmpty, m_Feeders[3].WasFoundEmpty);
                    }
                    if (m_OnFeederEmptyEvent != null)
                    {
                        m_OnFeederEmptyEvent();
                    }
                }
                else if (m_Feeders[i].TakeErrorEvent())
                {
                    if (m_OnFeederErrorEvent != null)
                    {
                        m_OnFeederErrorEvent();
                    }
                }
            }
        }

        // Queued empty checks are answered through the IsEmpty event.
        while (m_EmptyTasks.Count != 0)
        {
            int l_iFeeder = m_EmptyTasks.Dequeue();
            bool lb_Empty = m_Feeders[l_iFeeder].IsTicketFeederEmpty();
            if (m_OnFourFeedersIsEmptyEvent != null)
            {
                m_OnFourFeedersIsEmptyEvent(l_iFeeder, lb_Empty);
            }
        }
    }

    public void OnDestroy()
    {
        CloseLib();
    }

    public void OnApplicationQuit()
    {
        CloseLib();
    }

    private void CloseLib()
    {
        // Only a board that was opened is touched; the second call does nothing.
        if (mb_Ready)
        {
            KaboomAdrioFxPlusFourFeedersDll.AdrioPlayerButtonLightTy l_Lights = new KaboomAdrioFxPlusFourFeedersDll.AdrioPlayerButtonLightTy();
            l_Lights.un16AllLight = ALL_LIGHTS;
            KaboomAdrioFxPlusFourFeedersDll.ClrPlayerButtonLight(l_Lights);
            KaboomAdrioFxPlusFourFeedersDll.AdrioRstTicketFeederCntTy l_Feeders = new KaboomAdrioFxPlusFourFeedersDll.AdrioRstTicketFeederCntTy();
            l_Feeders.un16AllFeeder = ALL_FEEDERS;
            KaboomAdrioFxPlusFourFeedersDll.ResetTicketFeederAdrio5(l_Feeders);
            KaboomAdrioFxPlusFourFeedersDll.CloseLib();
            mb_Ready = false;
            for (int i = 0; i < FEEDER_COUNT; ++i)
            {
                m_Feeders[i].m_Ready = false;
            }
        }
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

    public void RegisterOnFourFeedersEmptyEventCallback(OnFourFeedersEmptyEvent ao_Event)
    {
        m_OnFourFeedersEmptyEvent += ao_Event;
    }

    public void UnregisterOnFourFeedersEmptyEventCallback(OnFourFeedersEmptyEvent ao_Event)
    {
        m_OnFourFeedersEmptyEvent -= ao_Event;
    }

    public void RegisterOnFourFeedersIsEmptyEventCallback(OnFourFeedersIsEmptyEvent ao_Event)
    {
        m_OnFourFeedersIsEmptyEvent += ao_Event;
    }

    public void UnregisterOnFourFeedersIsEmptyEventCallback(OnFourFeedersIsEmptyEvent ao_Event)
    {
        m_OnFourFeedersIsEmptyEvent -= ao_Event;
    }

    #endregion

    #region Board callbacks

    /// <summary>
    /// Keypad state: Enter (the operator key) 0x1, Down 0x2, Select 0x4, Up 0x8. A bit that
    /// changed is a press when it is now set and a release when it is now clear.
    /// </summary>
    private void OnKeyboardEvent(KaboomAdrioFxPlusFourFeedersDll.AdrioKeypadTy i_Keypad)
    {
        KaboomAdrioFxPlusFourFeedersDll.AdrioKeypadTy_unmarshal l_Keys = new KaboomAdrioFxPlusFourFeedersDll.AdrioKeypadTy_unmarshal(i_Keypad);
        lock (m_EventLock)
        {
            AddButtonEvent(mo_LastKeys.KeyEnter, l_Keys.KeyEnter, KaboomButton.Button.BUTTON_OPERATOR_PRESS, KaboomButton.Button.BUTTON_OPERATOR_RELEASE);
            AddButtonEvent(mo_LastKeys.KeyDown, l_Keys.KeyDown, KaboomButton.Button.BUTTON_DOWN_PRESS, KaboomButton.Button.BUTTON_DOWN_RELEASE);
            AddButtonEvent(mo_LastKeys.KeyUp, l_Keys.KeyUp, KaboomButton.Button.BUTTON_UP_PRESS, KaboomButton.Button.BUTTON_UP_RELEASE);
            AddButtonEvent(mo_LastKeys.KeySel, l_Keys.KeySel, KaboomButton.Button.BUTTON_SELECT_PRESS, KaboomButton.Button.BUTTON_SELECT_RELEASE);
            mo_LastKeys = l_Keys;
        }
    }

    private void AddButtonEvent(bool i_Before, bool i_Now, KaboomButton.Button i_Press, KaboomButton.Button i_Release)
    {
        if (i_Before != i_Now)
        {
            m_ButtonEvents.Add(i_Now ? i_Press : i_Release);
        }
    }

    /// <summary>
    /// Absolute counters of both inputs of each door. The change of each door's total since the
    /// last event is queued as one coin event; totals above 32000 get the counters reset from
    /// Update, as on the other boards.
    /// </summary>
    private void OnCoinCountEvent(KaboomAdrioFxPlusFourFeedersDll.AdrioCoinCounterEvtTy i_Coins)
    {
        UInt16[] l_Totals = new UInt16[]
        {
            (UInt16)(i_Coins.Door1.un16CoinInput1 + i_Coins.Door1.un16CoinInput2),
            (UInt16)(i_Coins.Door2.un16CoinInput1 + i_Coins.Door2.un16CoinInput2),
            (UInt16)(i_Coins.Door3.un16CoinInput1 + i_Coins.Door3.un16CoinInput2),
            (UInt16)(i_Coins.Door4.un16CoinInput1 + i_Coins.Door4.un16CoinInput2)
        };
        lock (m_EventLock)
        {
            UInt16[] l_Diff = new UInt16[DOOR_COUNT];
            bool lb_Changed = false;
            for (int i = 0; i < DOOR_COUNT; ++i)
            {
                l_Diff[i] = (UInt16)(l_Totals[i] - m_PreviousCoins[i]);
                m_PreviousCoins[i] = l_Totals[i];
                lb_Changed |= (l_Diff[i] != 0);
                mb_ResetCoins |= (l_Totals[i] > 32000);
            }
            if (lb_Changed)
            {
                m_CoinEvents.Add(l_Diff);
            }
        }
    }

    private bool ResetCoins()
    {
        lock (m_EventLock)
        {
            mb_ResetCoins = false;
            Array.Clear(m_PreviousCoins, 0, m_PreviousCoins.Length);
        }
        KaboomAdrioFxPlusFourFeedersDll.AdrioRstCoinCounterTy l_Doors = new KaboomAdrioFxPlusFourFeedersDll.AdrioRstCoinCounterTy();
        l_Doors.un16AllDoor = ALL_COIN_INPUTS;
        return KaboomAdrioFxPlusFourFeedersDll.ResetCoinCountAdrio5(l_Doors) == KaboomAdrioFxPlusFourFeedersDll.KABOOM_DLL_ERROR.NO_ERROR;
    }

    #endregion

    #region Feeders

    public bool IsTicketFeederBusy()
    {
        bool lb_Busy = false;
        for (int i = 0; i < FEEDER_COUNT; ++i)
        {
            lb_Busy |= m_Feeders[i].IsBusy;
        }
        return lb_Busy;
    }

    public void IsTicketFeederBusy(ref bool bFeeder1, ref bool bFeeder2, ref bool bFeeder3, ref bool bFeeder4)
    {
        bFeeder1 = m_Feeders[0].IsBusy;
        bFeeder2 = m_Feeders[1].IsBusy;
        bFeeder3 = m_Feeders[2].IsBusy;
        bFeeder4 = m_Feeders[3].IsBusy;
    }

    /// <summary>
    /// True when any feeder is empty or faulted. Each feeder is asked, so all their states are
    /// fresh afterwards.
    /// </summary>
    public bool IsTicketFeederEmpty()
    {
        bool lb_Empty = false;
        for (int i = 0; i < FEEDER_COUNT; ++i)
        {
            lb_Empty |= m_Feeders[i].IsTicketFeederEmpty();
        }
        return lb_Empty;
    }

    /// <summary>
    /// Queues an empty check of one feeder (0 to 3); the next Update answers it through the
    /// IsEmpty event. False when the board is not open or the feeder does not exist.
    /// </summary>
    public bool AddFeederEmptyTask(int i_Feeder)
    {
        if ((mb_Ready == false) || (IsFeeder(i_Feeder) == false))
        {
            return false;
        }
        m_EmptyTasks.Enqueue(i_Feeder);
        return true;
    }

    public void IsTicketFeederError(ref bool bFeeder1, ref bool bFeeder2, ref bool bFeeder3, ref bool bFeeder4)
    {
        bFeeder1 = m_Feeders[0].IsError;
        bFeeder2 = m_Feeders[1].IsError;
        bFeeder3 = m_Feeders[2].IsError;
        bFeeder4 = m_Feeders[3].IsError;
    }

    public bool ResetTicketFeeder(bool ab_FullReset = true)
    {
        bool lb_Ok = true;
        for (int i = 0; i < FEEDER_COUNT; ++i)
        {
            lb_Ok &= m_Feeders[i].ResetTicketFeeder(ab_FullReset);
        }
        return lb_Ok;
    }

    public bool ResetTicketFeeder(int i_Feeder, bool ab_FullReset = true)
    {
        if (IsFeeder(i_Feeder) == false)
        {
            return false;
        }
        return m_Feeders[i_Feeder].ResetTicketFeeder(ab_FullReset);
    }

    public bool GiveTickets(UInt16 i_FeederID, UInt16 i_ticket, bool b_finalize)
    {
        if (IsFeeder(i_FeederID) == false)
        {
            return false;
        }
        return m_Feeders[i_FeederID].GiveTickets(i_ticket, b_finalize, GetTicketValue());
    }

    public void GetTicketsOwed(UInt16 i_Feeder, ref UInt16 i_ticket)
    {
        i_ticket = 0;
        if (IsFeeder(i_Feeder))
        {
            m_Feeders[i_Feeder].GetTicketsOwed(ref i_ticket, GetTicketValue());
        }
    }

    /// <summary>
    /// True while the feeder sends or still has whole tickets queued.
    /// </summary>
    public bool IsGivingTickets(int i_FeederID)
    {
        if (IsFeeder(i_FeederID) == false)
        {
            return false;
        }
        return m_Feeders[i_FeederID].IsGivingTickets(GetTicketValue());
    }

    private bool IsFeeder(int i_Feeder)
    {
        return (i_Feeder >= 0) && (i_Feeder < FEEDER_COUNT);
    }

    private UInt16 GetTicketValue()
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

    #region Outputs

    public bool ClearPlayerLight(KaboomOutput.OutputPlayerLight i_Mask)
    {
        if (mb_Ready == false)
        {
            return false;
        }
        KaboomAdrioFxPlusFourFeedersDll.AdrioPlayerButtonLightTy l_Lights = new KaboomAdrioFxPlusFourFeedersDll.AdrioPlayerButtonLightTy();
        l_Lights.un16AllLight = (UInt16)i_Mask;
        return KaboomAdrioFxPlusFourFeedersDll.ClrPlayerButtonLight(l_Lights) == KaboomAdrioFxPlusFourFeedersDll.KABOOM_DLL_ERROR.NO_ERROR;
    }

    public bool SetPlayerLight(KaboomOutput.OutputPlayerLight i_Mask)
    {
        if (mb_Ready == false)
        {
            return false;
        }
        KaboomAdrioFxPlusFourFeedersDll.AdrioPlayerButtonLightTy l_Lights = new KaboomAdrioFxPlusFourFeedersDll.AdrioPlayerButtonLightTy();
        l_Lights.un16AllLight = (UInt16)i_Mask;
        return KaboomAdrioFxPlusFourFeedersDll.SetPlayerButtonLight(l_Lights) == KaboomAdrioFxPlusFourFeedersDll.KABOOM_DLL_ERROR.NO_ERROR;
    }

    /// <summary>
    /// This board's library has no extended outputs, so there is no mechanical counter to step.
    /// </summary>
    public void IncrementCounter(KaboomOutput.OutputExtended i_CounterId)
    {
    }

    #endregion

    // PRIVATE VARIABLES

    private static KaboomAdrioFxPlusFourFeeders ms_Instance;

    private const int FEEDER_COUNT = 4;
    private const int DOOR_COUNT = 4;
    private const UInt16 ALL_FEEDERS = 0x000F;
    private const UInt16 ALL_LIGHTS = 0x000F;
    private const UInt16 ALL_COIN_INPUTS = 0x00FF;
    private const int SERIAL_PORT_MIN = 2;
    private const int SERIAL_PORT_MAX = 19;

    private int mi_SerialPort;
    private Boolean mb_Ready;
    private Boolean mb_OnFeederEvents;

    private KaboomTicketFeeder[] m_Feeders = new KaboomTicketFeeder[FEEDER_COUNT];
    private Queue<int> m_EmptyTasks = new Queue<int>();

    private event OnKeyEvent m_OnKeyEvent;
    private event OnCoinEvent m_OnCoinEvent;
    private event OnFeederErrorEvent m_OnFeederErrorEvent;
    private event OnFeederEmptyEvent m_OnFeederEmptyEvent;
    private event OnFourFeedersEmptyEvent m_OnFourFeedersEmptyEvent;
    private event OnFourFeedersIsEmptyEvent m_OnFourFeedersIsEmptyEvent;

    /// <summary>
    /// The delegates handed to the library are kept here for the whole session, so the garbage
    /// collector never frees one the library still holds.
    /// </summary>
    private KaboomAdrioFxPlusFourFeedersDll.FuncAdrioKeyboardEvent m_KeyboardEventDelegate;
    private KaboomAdrioFxPlusFourFeedersDll.FuncAdrioCoinEvent m_CoinEventDelegate;

    // Filled by the board callbacks, emptied by Update; guarded by m_EventLock.
    private readonly object m_EventLock = new object();
    private KaboomAdrioFxPlusFourFeedersDll.AdrioKeypadTy_unmarshal mo_LastKeys = new KaboomAdrioFxPlusFourFeedersDll.AdrioKeypadTy_unmarshal(new KaboomAdrioFxPlusFourFeedersDll.AdrioKeypadTy());
    private UInt16[] m_PreviousCoins = new UInt16[DOOR_COUNT];
    private Boolean mb_ResetCoins;
    private List<KaboomButton.Button> m_ButtonEvents = new List<KaboomButton.Button>();
    private List<UInt16[]> m_CoinEvents = new List<UInt16[]>();
    private List<KaboomButton.Button> m_PendingButtons = new List<KaboomButton.Button>();
    private List<UInt16[]> m_PendingCoins = new List<UInt16[]>();
}
