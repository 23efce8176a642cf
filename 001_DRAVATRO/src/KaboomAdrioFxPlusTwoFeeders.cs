using System;
using System.Collections.Generic;
using DRAVATRO;
using UnityEngine;
using KaboomAdrioFxPlusDllWrapper;
using KaboomAdrioFxPlusFourFeedersDllWrapper;

/// <summary>
/// The two-feeder cabinet board: a Plus board (keypad, two coin inputs, outputs, IR prize detector,
/// extended outputs for the mechanical counters) with two ticket feeders. It has no library of its
/// own, so it is driven through the two that exist: the Plus library for everything but the
/// tickets, and the per-feeder calls of the four-feeder library for feeders 1 and 2. Neither offers
/// a wheel spinner or a LED display, so those calls answer false.
/// It is a plain class, not a scene object: KaboomManager starts it, updates it every frame and
/// closes it when the application quits.
/// </summary>
public class KaboomAdrioFxPlusTwoFeeders
{
    public delegate void OnKeyEvent(KaboomButton.Button aun16Button);
    public delegate void OnCoinEvent(UInt16 aUn16CoinCount1, UInt16 aUn16CoinCount2, UInt16 aUn16CoinCount3, UInt16 aUn16CoinCount4);
    public delegate void OnFeederErrorEvent();
    public delegate void OnFeederEmptyEvent();
    public delegate void OnObjectEvent(UInt16 aun16SlotID, Boolean b_Success, Boolean b_Defective);
    public delegate void OnWheelSpinnerEvent(byte un8ResquestedTarget, byte un8RequestedPhase, byte un8Target, byte un8Phase);

    public static KaboomAdrioFxPlusTwoFeeders Instance
    {
        get
        {
            if (ms_Instance == null)
            {
                ms_Instance = new KaboomAdrioFxPlusTwoFeeders();
            }
            return ms_Instance;
        }
    }

    /// <summary>
    /// This gates only the delivery of the empty and error notifications; they stay pending (and
    /// hold back that feeder) until it is true.
    /// </summary>
    public bool SetFeederEvents { set { mb_OnFeederEvents = value; } }

    private KaboomAdrioFxPlusTwoFeeders()
    {
        mb_Ready = false;
        mb_OnFeederEvents = true;
        m_ButtonMask = 48;
        m_Feeder1 = new KaboomTicketFeeder(1);
        m_Feeder2 = new KaboomTicketFeeder(2);
        m_KeyPressEventDelegate = new KaboomAdrioFxPlusDll.FuncKaboomKeyboardEvent(OnKeyboardEvent);
        m_CoinChangeEventDelegate = new KaboomAdrioFxPlusDll.FuncKaboomCoinEvent(OnCoinCountEvent);
        m_ObjectDetectedEventDelegate = new KaboomAdrioFxPlusDll.FuncKaboomObjectDetectedEvent(OnObjectDetectedEvent);
        m_ObjectNotDetectedEventDelegate = new KaboomAdrioFxPlusDll.FuncKaboomObjectNotDetectedEvent(OnNoObjectDetectedEvent);
    }

    #region Life cycle

    public void Start()
    {
        KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR l_eError = KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR.NO_ERROR;
        if (mb_Ready)
        {
            return;
        }

        mi_SerialPort = (Application.platform == RuntimePlatform.LinuxPlayer) ? -1 : SERIAL_PORT_MIN;
        do
        {
            // The pre-increment makes the first port tried one above the start value (0 on Linux,
            // 3 elsewhere); the loop stops at the first port that opens.
            l_eError = KaboomAdrioFxPlusDll.InitLib(++mi_SerialPort, m_KeyPressEventDelegate,
                                                                     m_CoinChangeEventDelegate,
                                                                     m_ObjectDetectedEventDelegate,
                                                                     m_ObjectNotDetectedEventDelegate);
        } while ((mi_SerialPort != SERIAL_PORT_MAX) && (l_eError != KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR.NO_ERROR));

        if (l_eError != KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR.NO_ERROR)
        {
            return;
        }

        // The feeders answer on the same port. Keypad and coins come from the Plus library, so the
        // four-feeder library gets no callbacks and no events are enabled on it.
        if ((KaboomAdrioFxPlusFourFeedersDll.InitLib(mi_SerialPort, null, null, null, null) != KaboomAdrioFxPlusFourFeedersDll.KABOOM_DLL_ERROR.NO_ERROR))
        {
            KaboomAdrioFxPlusDll.CloseLib();
            return;
        }

        if (ResetCoins() == false)
        {
            KaboomAdrioFxPlusFourFeedersDll.CloseLib();
            KaboomAdrioFxPlusDll.CloseLib();
            return;
        }

        mb_Ready = true;
        m_Feeder1.m_Ready = true;
        m_Feeder2.m_Ready = true;
        m_Feeder1.ResetTicketFeeder(true);
        m_Feeder2.ResetTicketFeeder(true);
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
            // Any object event ends the prize wait, even with no listener registered.
            if (m_ObjectEvents.Count != 0)
            {
                mb_WaitForPrize = false;
                if (m_OnObjectEvent != null)
                {
                    m_PendingObjects.AddRange(m_ObjectEvents);
                    m_ObjectEvents.Clear();
                }
            }
        }
        for (int i = 0; i < m_PendingButtons.Count; ++i)
        {
            m_OnKeyEvent(m_PendingButtons[i]);
        }
        m_PendingButtons.Clear();
        for (int i = 0; i < m_PendingCoins.Count; ++i)
        {
            m_OnCoinEvent(m_PendingCoins[i].Coins1, m_PendingCoins[i].Coins2, 0, 0);
        }
        m_PendingCoins.Clear();
        for (int i = 0; i < m_PendingObjects.Count; ++i)
        {
            m_OnObjectEvent(m_PendingObjects[i].SlotID, m_PendingObjects[i].b_Success, m_PendingObjects[i].b_Defective);
        }
        m_PendingObjects.Clear();

        if (mb_ResetCoins)
        {
            ResetCoins();
        }

        UpdatePrize();
        UpdateCounters();

        UInt16 l_TicketValue = GetTicketValue();
        m_Feeder1.Update(Time.deltaTime, l_TicketValue);
        m_Feeder2.Update(Time.deltaTime, l_TicketValue);

        // One notification per feeder and frame, empty before error.
        if (mb_OnFeederEvents)
        {
            SendFeederEvent(m_Feeder1);
            SendFeederEvent(m_Feeder2);
        }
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
            KaboomAdrioFxPlusDll.ClearOutput(65440);
            KaboomAdrioFxPlusFourFeedersDll.AdrioRstTicketFeederCntTy l_Feeders = new KaboomAdrioFxPlusFourFeedersDll.AdrioRstTicketFeederCntTy();
            l_Feeders.un16AllFeeder = BOTH_FEEDERS;
            KaboomAdrioFxPlusFourFeedersDll.ResetTicketFeederAdrio5(l_Feeders);
            KaboomAdrioFxPlusFourFeedersDll.CloseLib();
            KaboomAdrioFxPlusDll.CloseLib();
            mb_Ready = false;
            m_Feeder1.m_Ready = false;
            m_Feeder2.m_Ready = false;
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

    public void RegisterOnObjectEventCallback(OnObjectEvent ao_Event)
    {
        m_OnObjectEvent += ao_Event;
    }

    public void UnregisterOnObjectEventCallback(OnObjectEvent ao_Event)
    {
        m_OnObjectEvent -= ao_Event;
    }

    /// <summary>
    /// Kept for the listener's sake; without a wheel spinner no wheel event is ever raised.
    /// </summary>
    public void RegisterOnWheelSpinnerEventCallback(OnWheelSpinnerEvent ao_Event)
    {
        m_OnWheelSpinnerEvent += ao_Event;
    }

    public void UnregisterOnWheelSpinnerEventCallback(OnWheelSpinnerEvent ao_Event)
    {
        m_OnWheelSpinnerEvent -= ao_Event;
    }

    #endregion

    #region Board callbacks

    /// <summary>
    /// The Plus keypad state: operator 0x1, down 0x2, up 0x4, select 0x8. XOR with the previous
    /// state gives the bits that changed; a changed bit now set is a press, now clear a release.
    /// </summary>
    private void OnKeyboardEvent(UInt16 aun16Button)
    {
        lock (m_EventLock)
        {
            Int32 l_iBtnChange = aun16Button ^ m_ButtonMask;
            AddButtonEvent(l_iBtnChange, aun16Button, BUTTON_OPERATOR, KaboomButton.Button.BUTTON_OPERATOR_PRESS, KaboomButton.Button.BUTTON_OPERATOR_RELEASE);
            AddButtonEvent(l_iBtnChange, aun16Button, BUTTON_DOWN, KaboomButton.Button.BUTTON_DOWN_PRESS, KaboomButton.Button.BUTTON_DOWN_RELEASE);
            AddButtonEvent(l_iBtnChange, aun16Button, BUTTON_UP, KaboomButton.Button.BUTTON_UP_PRESS, KaboomButton.Button.BUTTON_UP_RELEASE);
            AddButtonEvent(l_iBtnChange, aun16Button, BUTTON_SELECT, KaboomButton.Button.BUTTON_SELECT_PRESS, KaboomButton.Button.BUTTON_SELECT_RELEASE);
            m_ButtonMask = aun16Button;
        }
    }

    private void AddButtonEvent(Int32 i_Change, Int32 i_State, Int32 i_Bit, KaboomButton.Button i_Press, KaboomButton.Button i_Release)
    {
        if ((i_Change & i_Bit) != 0)
        {
            m_ButtonEvents.Add(((i_State & i_Bit) != 0) ? i_Press : i_Release);
        }
    }

    /// <summary>
    /// Absolute counters of the two coin inputs; the change since the last event is queued.
    /// Counts above 32000 get the counters reset from Update.
    /// </summary>
    private void OnCoinCountEvent(UInt16 aUn16CoinCount1, UInt16 aUn16CoinCount2)
    {
        lock (m_EventLock)
        {
            UInt16 l_Diff1 = (UInt16)(aUn16CoinCount1 - m_PreviousCoins1);
            UInt16 l_Diff2 = (UInt16)(aUn16CoinCount2 - m_PreviousCoins2);
            m_PreviousCoins1 = aUn16CoinCount1;
            m_PreviousCoins2 = aUn16CoinCount2;
            if ((l_Diff1 != 0) || (l_Diff2 != 0))
            {
                m_CoinEvents.Add(new CoinCountEvent(l_Diff1, l_Diff2));
            }
            mb_ResetCoins |= (aUn16CoinCount1 > 32000) || (aUn16CoinCount2 > 32000);
        }
    }

    private void OnObjectDetectedEvent(UInt16 un16Output, UInt16 un16PulseCnt)
    {
        lock (m_EventLock)
        {
            m_ObjectEvents.Add(new ObjectEvent(un16Output, true, false));
        }
    }

    /// <summary>
    /// A "not detected" report within 5 seconds of the prize start is flagged as defective.
    /// </summary>
    private void OnNoObjectDetectedEvent(UInt16 un16Output)
    {
        lock (m_EventLock)
        {
            m_ObjectEvents.Add(new ObjectEvent(un16Output, false, m_PrizeTime < 5));
        }
    }

    private bool ResetCoins()
    {
        UInt16 lUn16CoinCount1 = 0;
        UInt16 lUn16CoinCount2 = 0;
        lock (m_EventLock)
        {
            mb_ResetCoins = false;
            m_PreviousCoins1 = 0;
            m_PreviousCoins2 = 0;
        }
        return KaboomAdrioFxPlusDll.ResetCoinCount(ref lUn16CoinCount1, ref lUn16CoinCount2) == KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR.NO_ERROR;
    }

    #endregion

    #region Feeders

    public bool IsTicketFeederBusy()
    {
        return m_Feeder1.IsBusy || m_Feeder2.IsBusy;
    }

    /// <summary>
    /// True when either feeder is empty or faulted. Both are asked, so both states are fresh
    /// afterwards.
    /// </summary>
    public bool IsTicketFeederEmpty()
    {
        bool lb_Empty1 = m_Feeder1.IsTicketFeederEmpty();
        bool lb_Empty2 = m_Feeder2.IsTicketFeederEmpty();
        return lb_Empty1 || lb_Empty2;
    }

    public bool ResetTicketFeeder(bool ab_FullReset = true)
    {
        bool lb_Ok1 = m_Feeder1.ResetTicketFeeder(ab_FullReset);
        bool lb_Ok2 = m_Feeder2.ResetTicketFeeder(ab_FullReset);
        return lb_Ok1 && lb_Ok2;
    }

    /// <summary>
    /// Queues i_ticket1 units on feeder 1 and i_ticket2 on feeder 2. False when the board is not
    /// open, or when a feeder given tickets is empty or faulted (they stay queued and are fed after
    /// recovery).
    /// </summary>
    public bool GiveTickets(UInt16 i_ticket1, UInt16 i_ticket2, bool b_finalize)
    {
        if (mb_Ready == false)
        {
            return false;
        }
        UInt16 l_TicketValue = GetTicketValue();
        bool lb_Ok1 = m_Feeder1.GiveTickets(i_ticket1, b_finalize, l_TicketValue);
        bool lb_Ok2 = m_Feeder2.GiveTickets(i_ticket2, b_finalize, l_TicketValue);
        return (lb_Ok1 || (i_ticket1 == 0)) && (lb_Ok2 || (i_ticket2 == 0));
    }

    public void GetTicketsOwed(ref UInt16 i_ticket1, ref UInt16 i_ticket2)
    {
        UInt16 l_TicketValue = GetTicketValue();
        m_Feeder1.GetTicketsOwed(ref i_ticket1, l_TicketValue);
        m_Feeder2.GetTicketsOwed(ref i_ticket2, l_TicketValue);
    }

    public void GetCurrentTicketsOwed(ref UInt16 i_ticket1, ref UInt16 i_ticket2)
    {
        UInt16 l_TicketValue = GetTicketValue();
        m_Feeder1.GetCurrentTicketsOwed(ref i_ticket1, l_TicketValue);
        m_Feeder2.GetCurrentTicketsOwed(ref i_ticket2, l_TicketValue);
    }

    private void SendFeederEvent(KaboomTicketFeeder i_Feeder)
    {
        if (i_Feeder.TakeEmptyEvent())
        {
            if (m_OnFeederEmptyEvent != null)
            {
                m_OnFeederEmptyEvent();
            }
        }
        else if (i_Feeder.TakeErrorEvent())
        {
            if (m_OnFeederErrorEvent != null)
            {
                m_OnFeederErrorEvent();
            }
        }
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

    public void ClearOutput(KaboomOutput.Output i_Mask)
    {
        if (mb_Ready == true)
        {
            KaboomAdrioFxPlusDll.ClearOutput((UInt16)i_Mask);
        }
    }

    public void SetOutput(KaboomOutput.Output i_Mask)
    {
        if (mb_Ready == true)
        {
            KaboomAdrioFxPlusDll.SetOutput((UInt16)i_Mask);
        }
    }

    /// <summary>
    /// Starts the IR detector of the slot; the result arrives as an object event. With no
    /// detection within 30 seconds a failed, defective event for slot 0 is raised.
    /// </summary>
    public bool GivePrize(KaboomOutput.OutputPrize i_Slot)
    {
        if (mb_Ready == false)
        {
            return false;
        }
        if (KaboomAdrioFxPlusDll.StartIRDetector((UInt16)i_Slot) == KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR.NO_ERROR)
        {
            lock (m_EventLock)
            {
                mb_WaitForPrize = true;
                m_PrizeTime = 0;
            }
            return true;
        }
        return false;
    }

    private void UpdatePrize()
    {
        lock (m_EventLock)
        {
            if (mb_WaitForPrize == true)
            {
                m_PrizeTime += Time.deltaTime;
                if (m_PrizeTime >= PRIZE_TIMEOUT)
                {
                    mb_WaitForPrize = false;
                    m_ObjectEvents.Add(new ObjectEvent(0, false, true));
                }
            }
        }
    }

    /// <summary>
    /// Each call holds the extended output for one second, so the mechanical counter registers one
    /// step.
    /// </summary>
    public void IncrementCounter(KaboomOutput.OutputExtended i_CounterId)
    {
        if (mb_Ready == false)
        {
            return;
        }
        KaboomAdrioFxPlusDll.SetExtendedOutput((UInt16)i_CounterId);
        m_CounterPulses.Add(new CounterPulse(i_CounterId, COUNTER_PULSE_TIME));
    }

    private void UpdateCounters()
    {
        for (int i = m_CounterPulses.Count - 1; i >= 0; --i)
        {
            m_CounterPulses[i].m_TimeLeft -= Time.deltaTime;
            if (m_CounterPulses[i].m_TimeLeft <= 0)
            {
                KaboomAdrioFxPlusDll.ClearExtendedOutput((UInt16)m_CounterPulses[i].m_CounterId);
                m_CounterPulses.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Neither library drives a wheel spinner.
    /// </summary>
    public bool StartWheelSpinner(byte un8Target, byte un8Phase)
    {
        return false;
    }

    /// <summary>
    /// Neither library drives a LED display.
    /// </summary>
    public bool SetLedDisplay(UInt16 un16Value)
    {
        return false;
    }

    #endregion

    // PRIVATE VARIABLES

    private static KaboomAdrioFxPlusTwoFeeders ms_Instance;

    private const int SERIAL_PORT_MIN = 2;
    private const int SERIAL_PORT_MAX = 19;
    private const UInt16 BOTH_FEEDERS = 0x0003;
    private const float PRIZE_TIMEOUT = 30f;
    private const float COUNTER_PULSE_TIME = 1f;

    private const Int32 BUTTON_OPERATOR = 0x1;
    private const Int32 BUTTON_DOWN = 0x2;
    private const Int32 BUTTON_UP = 0x4;
    private const Int32 BUTTON_SELECT = 0x8;

    private int mi_SerialPort;
    private Boolean mb_Ready;
    private Boolean mb_OnFeederEvents;

    private KaboomTicketFeeder m_Feeder1;
    private KaboomTicketFeeder m_Feeder2;
    private List<CounterPulse> m_CounterPulses = new List<CounterPulse>();

    private event OnKeyEvent m_OnKeyEvent;
    private event OnCoinEvent m_OnCoinEvent;
    private event OnFeederErrorEvent m_OnFeederErrorEvent;
    private event OnFeederEmptyEvent m_OnFeederEmptyEvent;
    private event OnObjectEvent m_OnObjectEvent;
    private event OnWheelSpinnerEvent m_OnWheelSpinnerEvent;

    /// <summary>
    /// The delegates handed to the Plus library are kept here for the whole session, so the
    /// garbage collector never frees one the library still holds.
    /// </summary>
    private KaboomAdrioFxPlusDll.FuncKaboomKeyboardEvent m_KeyPressEventDelegate;
    private KaboomAdrioFxPlusDll.FuncKaboomCoinEvent m_CoinChangeEventDelegate;
    private KaboomAdrioFxPlusDll.FuncKaboomObjectDetectedEvent m_ObjectDetectedEventDelegate;
    private KaboomAdrioFxPlusDll.FuncKaboomObjectNotDetectedEvent m_ObjectNotDetectedEventDelegate;

    // Filled by the board callbacks, emptied by Update; guarded by m_EventLock.
    private readonly object m_EventLock = new object();
    private Int32 m_ButtonMask;
    private UInt16 m_PreviousCoins1;
    private UInt16 m_PreviousCoins2;
    private Boolean mb_ResetCoins;
    private Boolean mb_WaitForPrize;
    private float m_PrizeTime;
    private List<KaboomButton.Button> m_ButtonEvents = new List<KaboomButton.Button>();
    private List<CoinCountEvent> m_CoinEvents = new List<CoinCountEvent>();
    private List<ObjectEvent> m_ObjectEvents = new List<ObjectEvent>();
    private List<KaboomButton.Button> m_PendingButtons = new List<KaboomButton.Button>();
    private List<CoinCountEvent> m_PendingCoins = new List<CoinCountEvent>();
    private List<ObjectEvent> m_PendingObjects = new List<ObjectEvent>();

    private class CoinCountEvent
    {
        public UInt16 Coins1;
        public UInt16 Coins2;
        public CoinCountEvent(UInt16 c1, UInt16 c2)
        {
            Coins1 = c1;
            Coins2 = c2;
        }
    }

    private class ObjectEvent
    {
        public UInt16 SlotID;
        public Boolean b_Success;
        public Boolean b_Defective;
        public ObjectEvent(UInt16 s, Boolean su, Boolean d)
        {
            SlotID = s;
            b_Success = su;
            b_Defective = d;
        }
    }

    private class CounterPulse
    {
        public KaboomOutput.OutputExtended m_CounterId;
        public float m_TimeLeft;
        public CounterPulse(KaboomOutput.OutputExtended i_CounterId, float i_Time)
        {
            m_CounterId = i_CounterId;
            m_TimeLeft = i_Time;
        }
    }
}
