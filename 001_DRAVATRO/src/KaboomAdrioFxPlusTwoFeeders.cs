using System;
using System.Collections.Generic;
using UnityEngine;
using KaboomAdrioFxPlusDllWrapper;
using KaboomAdrioFxPlusFourFeedersDllWrapper;

/// <summary>
/// The two-feeder cabinet board: a Plus board (keypad, two coin inputs, outputs, IR prize detector,
/// extended outputs for the mechanical counters) with two ticket feeders. It has no library of its
/// own, so it is driven through the two that exist: the Plus library for everything but the
/// tickets, and the per-feeder calls of the four-feeder library for feeders 1 and 2. Neither offers
/// a wheel spinner or a LED display, so those calls answer false.
/// Keypad, coins, feeders and the life cycle are KaboomAdrioFxPlusFeedersBoard's.
/// </summary>
public class KaboomAdrioFxPlusTwoFeeders : KaboomAdrioFxPlusFeedersBoard
{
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

    private KaboomAdrioFxPlusTwoFeeders() : base(FEEDER_COUNT)
    {
        m_KeyPressEventDelegate = new KaboomAdrioFxPlusDll.FuncKaboomKeyboardEvent(OnKeyboardEvent);
        m_CoinChangeEventDelegate = new KaboomAdrioFxPlusDll.FuncKaboomCoinEvent(OnCoinCountEvent);
        m_ObjectDetectedEventDelegate = new KaboomAdrioFxPlusDll.FuncKaboomObjectDetectedEvent(OnObjectDetectedEvent);
        m_ObjectNotDetectedEventDelegate = new KaboomAdrioFxPlusDll.FuncKaboomObjectNotDetectedEvent(OnNoObjectDetectedEvent);
    }

    #region Life cycle

    protected override bool InitLib(int i_SerialPort)
    {
        return KaboomAdrioFxPlusDll.InitLib(i_SerialPort, m_KeyPressEventDelegate,
                                                          m_CoinChangeEventDelegate,
                                                          m_ObjectDetectedEventDelegate,
                                                          m_ObjectNotDetectedEventDelegate) == KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR.NO_ERROR;
    }

    protected override bool OpenBoard(int i_SerialPort)
    {
        // The feeders answer on the same port. Keypad and coins come from the Plus library, so the
        // four-feeder library gets no callbacks and no events are enabled on it.
        if ((KaboomAdrioFxPlusFourFeedersDll.InitLib(i_SerialPort, null, null, null, null) != KaboomAdrioFxPlusFourFeedersDll.KABOOM_DLL_ERROR.NO_ERROR))
        {
            KaboomAdrioFxPlusDll.CloseLib();
            return false;
        }

        if (ResetCoins() == false)
        {
            KaboomAdrioFxPlusFourFeedersDll.CloseLib();
            KaboomAdrioFxPlusDll.CloseLib();
            return false;
        }
        return true;
    }

    protected override void CloseBoard()
    {
        KaboomAdrioFxPlusDll.ClearOutput(65440);
        CloseFeeders();
        KaboomAdrioFxPlusDll.CloseLib();
    }

    protected override void TakeBoardEvents()
    {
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

    protected override void SendBoardEvents()
    {
        for (int i = 0; i < m_PendingObjects.Count; ++i)
        {
            m_OnObjectEvent(m_PendingObjects[i].SlotID, m_PendingObjects[i].b_Success, m_PendingObjects[i].b_Defective);
        }
        m_PendingObjects.Clear();
    }

    protected override void UpdateOutputs()
    {
        UpdatePrize();
        UpdateCounters();
    }

    #endregion

    #region Callbacks registration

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
    /// The Plus keypad state: operator 0x1, down 0x2, up 0x4, select 0x8.
    /// </summary>
    private void OnKeyboardEvent(UInt16 aun16Button)
    {
        SetKeypadState((aun16Button & BUTTON_OPERATOR) != 0, (aun16Button & BUTTON_DOWN) != 0, (aun16Button & BUTTON_UP) != 0, (aun16Button & BUTTON_SELECT) != 0);
    }

    /// <summary>
    /// Absolute counters of the two coin inputs.
    /// </summary>
    private void OnCoinCountEvent(UInt16 aUn16CoinCount1, UInt16 aUn16CoinCount2)
    {
        SetCoinCounts(new UInt16[] { aUn16CoinCount1, aUn16CoinCount2 });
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

    protected override bool ResetCoinCounters()
    {
        UInt16 lUn16CoinCount1 = 0;
        UInt16 lUn16CoinCount2 = 0;
        return KaboomAdrioFxPlusDll.ResetCoinCount(ref lUn16CoinCount1, ref lUn16CoinCount2) == KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR.NO_ERROR;
    }

    #endregion

    #region Feeders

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
        bool lb_Ok1 = m_Feeders[0].GiveTickets(i_ticket1, b_finalize, l_TicketValue);
        bool lb_Ok2 = m_Feeders[1].GiveTickets(i_ticket2, b_finalize, l_TicketValue);
        return (lb_Ok1 || (i_ticket1 == 0)) && (lb_Ok2 || (i_ticket2 == 0));
    }

    public void GetTicketsOwed(ref UInt16 i_ticket1, ref UInt16 i_ticket2)
    {
        UInt16 l_TicketValue = GetTicketValue();
        m_Feeders[0].GetTicketsOwed(ref i_ticket1, l_TicketValue);
        m_Feeders[1].GetTicketsOwed(ref i_ticket2, l_TicketValue);
    }

    public void GetCurrentTicketsOwed(ref UInt16 i_ticket1, ref UInt16 i_ticket2)
    {
        UInt16 l_TicketValue = GetTicketValue();
        m_Feeders[0].GetCurrentTicketsOwed(ref i_ticket1, l_TicketValue);
        m_Feeders[1].GetCurrentTicketsOwed(ref i_ticket2, l_TicketValue);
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

    private const int FEEDER_COUNT = 2;
    private const float PRIZE_TIMEOUT = 30f;
    private const float COUNTER_PULSE_TIME = 1f;

    private const Int32 BUTTON_OPERATOR = 0x1;
    private const Int32 BUTTON_DOWN = 0x2;
    private const Int32 BUTTON_UP = 0x4;
    private const Int32 BUTTON_SELECT = 0x8;

    private List<CounterPulse> m_CounterPulses = new List<CounterPulse>();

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
    private Boolean mb_WaitForPrize;
    private float m_PrizeTime;
    private List<ObjectEvent> m_ObjectEvents = new List<ObjectEvent>();
    private List<ObjectEvent> m_PendingObjects = new List<ObjectEvent>();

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
