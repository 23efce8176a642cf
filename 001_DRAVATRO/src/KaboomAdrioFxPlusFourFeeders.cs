using System;
using System.Collections.Generic;
using KaboomAdrioFxPlusFourFeedersDllWrapper;

/// <summary>
/// The four-feeder cabinet board ("Adrio5"): operator keypad, four coin doors, four ticket feeders
/// and the player button lights. The game numbers the feeders 0 to 3, the board 1 to 4.
/// Keypad, coins, feeders and the life cycle are KaboomAdrioFxPlusFeedersBoard's.
/// </summary>
public class KaboomAdrioFxPlusFourFeeders : KaboomAdrioFxPlusFeedersBoard
{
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

    private KaboomAdrioFxPlusFourFeeders() : base(FEEDER_COUNT)
    {
        m_KeyboardEventDelegate = new KaboomAdrioFxPlusFourFeedersDll.FuncAdrioKeyboardEvent(OnKeyboardEvent);
        m_CoinEventDelegate = new KaboomAdrioFxPlusFourFeedersDll.FuncAdrioCoinEvent(OnCoinCountEvent);
    }

    #region Life cycle

    /// <summary>
    /// Ticket and player-button events are not used: the feeders are polled and the players use the
    /// keypad, so those callbacks are left out.
    /// </summary>
    protected override bool InitLib(int i_SerialPort)
    {
        return KaboomAdrioFxPlusFourFeedersDll.InitLib(i_SerialPort, m_KeyboardEventDelegate, m_CoinEventDelegate, null, null) == KaboomAdrioFxPlusFourFeedersDll.KABOOM_DLL_ERROR.NO_ERROR;
    }

    protected override bool OpenBoard(int i_SerialPort)
    {
        KaboomAdrioFxPlusFourFeedersDll.AdrioEventMaskTy_marshal l_EventMask = new KaboomAdrioFxPlusFourFeedersDll.AdrioEventMaskTy_marshal();
        l_EventMask.OperatorKeypadEvent = true;
        l_EventMask.CoinEvent = true;
        if ((KaboomAdrioFxPlusFourFeedersDll.SetEventMaskAdrio5(l_EventMask.get_AdrioEventMaskTy()) != KaboomAdrioFxPlusFourFeedersDll.KABOOM_DLL_ERROR.NO_ERROR) || (ResetCoins() == false))
        {
            KaboomAdrioFxPlusFourFeedersDll.CloseLib();
            return false;
        }
        return true;
    }

    protected override void CloseBoard()
    {
        KaboomAdrioFxPlusFourFeedersDll.AdrioPlayerButtonLightTy l_Lights = new KaboomAdrioFxPlusFourFeedersDll.AdrioPlayerButtonLightTy();
        l_Lights.un16AllLight = ALL_LIGHTS;
        KaboomAdrioFxPlusFourFeedersDll.ClrPlayerButtonLight(l_Lights);
        CloseFeeders();
    }

    /// <summary>
    /// Queued empty checks are answered through the IsEmpty event.
    /// </summary>
    protected override void UpdateFeederTasks()
    {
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

    #endregion

    #region Callbacks registration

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
    /// Keypad state: Enter (the operator key) 0x1, Down 0x2, Select 0x4, Up 0x8.
    /// </summary>
    private void OnKeyboardEvent(KaboomAdrioFxPlusFourFeedersDll.AdrioKeypadTy i_Keypad)
    {
        KaboomAdrioFxPlusFourFeedersDll.AdrioKeypadTy_unmarshal l_Keys = new KaboomAdrioFxPlusFourFeedersDll.AdrioKeypadTy_unmarshal(i_Keypad);
        SetKeypadState(l_Keys.KeyEnter, l_Keys.KeyDown, l_Keys.KeyUp, l_Keys.KeySel);
    }

    /// <summary>
    /// Absolute counters of both inputs of each door; each door's total counts as one coin input.
    /// </summary>
    private void OnCoinCountEvent(KaboomAdrioFxPlusFourFeedersDll.AdrioCoinCounterEvtTy i_Coins)
    {
        SetCoinCounts(new UInt16[]
        {
            (UInt16)(i_Coins.Door1.un16CoinInput1 + i_Coins.Door1.un16CoinInput2),
            (UInt16)(i_Coins.Door2.un16CoinInput1 + i_Coins.Door2.un16CoinInput2),
            (UInt16)(i_Coins.Door3.un16CoinInput1 + i_Coins.Door3.un16CoinInput2),
            (UInt16)(i_Coins.Door4.un16CoinInput1 + i_Coins.Door4.un16CoinInput2)
        });
    }

    protected override bool ResetCoinCounters()
    {
        KaboomAdrioFxPlusFourFeedersDll.AdrioRstCoinCounterTy l_Doors = new KaboomAdrioFxPlusFourFeedersDll.AdrioRstCoinCounterTy();
        l_Doors.un16AllDoor = ALL_COIN_INPUTS;
        return KaboomAdrioFxPlusFourFeedersDll.ResetCoinCountAdrio5(l_Doors) == KaboomAdrioFxPlusFourFeedersDll.KABOOM_DLL_ERROR.NO_ERROR;
    }

    #endregion

    #region Feeders

    public void IsTicketFeederBusy(ref bool bFeeder1, ref bool bFeeder2, ref bool bFeeder3, ref bool bFeeder4)
    {
        bFeeder1 = m_Feeders[0].IsBusy;
        bFeeder2 = m_Feeders[1].IsBusy;
        bFeeder3 = m_Feeders[2].IsBusy;
        bFeeder4 = m_Feeders[3].IsBusy;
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

    /// <summary>
    /// A feeder found empty raises the four-feeder event, with the state of every feeder, before
    /// the single one.
    /// </summary>
    protected override void SendFeederEmptyEvent()
    {
        if (m_OnFourFeedersEmptyEvent != null)
        {
            m_OnFourFeedersEmptyEvent(m_Feeders[0].WasFoundEmpty, m_Feeders[1].WasFoundEmpty, m_Feeders[2].WasFoundEmpty, m_Feeders[3].WasFoundEmpty);
        }
        base.SendFeederEmptyEvent();
    }

    private bool IsFeeder(int i_Feeder)
    {
        return (i_Feeder >= 0) && (i_Feeder < FEEDER_COUNT);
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
    private const UInt16 ALL_LIGHTS = 0x000F;
    private const UInt16 ALL_COIN_INPUTS = 0x00FF;

    private Queue<int> m_EmptyTasks = new Queue<int>();

    private event OnFourFeedersEmptyEvent m_OnFourFeedersEmptyEvent;
    private event OnFourFeedersIsEmptyEvent m_OnFourFeedersIsEmptyEvent;

    /// <summary>
    /// The delegates handed to the library are kept here for the whole session, so the garbage
    /// collector never frees one the library still holds.
    /// </summary>
    private KaboomAdrioFxPlusFourFeedersDll.FuncAdrioKeyboardEvent m_KeyboardEventDelegate;
    private KaboomAdrioFxPlusFourFeedersDll.FuncAdrioCoinEvent m_CoinEventDelegate;
}
