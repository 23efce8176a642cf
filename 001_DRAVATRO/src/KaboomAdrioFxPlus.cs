/*
 * Drives an arcade I/O board through a native library. At startup it finds the board by trying
 * serial ports in turn. The library's callbacks for buttons, coin counters and the prize sensor
 * are queued into static lists, and Update hands them to registered listeners. Tickets are tracked
 * in units: m_ticketGive is the total requested and m_ticketGiven is the part already sent.
 * SendTicketsToFeeder turns pending units into whole tickets, sets the board's feed target and
 * polls the board's counter until it reaches the target or the feeder reads empty or jams. Empty
 * and error states are latched as flags, and Update raises them as callbacks.
 */
using UnityEngine;
using DRAVATRO;

using System;
using System.Collections;
using System.Collections.Generic;

using KaboomAdrioFxPlusDllWrapper;

public class KaboomAdrioFxPlus : Singleton<KaboomAdrioFxPlus>
{
    /// <summary>
    /// Write-only. While false, a pending feeder empty or error flag stays set without raising a
    /// callback. Because Update only starts a ticket send when no such flag is pending, sends also
    /// stop until this is true again.
    /// </summary>
    public bool SetFeederEvents { set { mb_OnFeederEvents = value; } }

    public override void Awake()
    {
        mb_Ready = false;
        // 48 has none of the four button bits (0x1 to 0x8) set, so the board's first report counts
        // each button bit it has set as a press.
        m_ButtonMask = 48;
        // mb_Ready is still false here, so this only zeros the local coin counts and returns false
        // without calling the board.
        ResetCoins();

        // With mb_Ready false, ResetTicketFeeder clears the ticket totals and feeder flags but
        // makes no board call.
        ResetTickets();
        ResetTicketFeeder();

        mb_OnFeederEvents = true;
        mb_OnFeederErrorEvent = false;
        mb_OnFeederEmptyEvent = false;

        m_TicketJamTimer = 0;

        m_PrizeTime = 0;
        mb_WaitForPrize = false;

        // This runs after the fields are reset. Once a port opens, it repeats the coin and feeder
        // resets against the board.
        _Initialize();
        m_DontDestroyOnLoad = true;
        base.Awake();
    }

    private void _Initialize()
    {
        KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR pError = KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR.NO_ERROR;
        if (!mb_Ready)
        {
            // The loop pre-increments the port, so Linux tries ports 0 through 19 and other
            // platforms try 3 through 19. The loop stops after port 19 or at the first port that
            // opens.
            if (Application.platform == RuntimePlatform.LinuxPlayer)
            {
                mi_SerialPort = -1;
            }
            else
            {
                mi_SerialPort = SERIAL_PORT_MIN;
            }

            do
            {
                // The callback delegates live in instance fields, so they stay referenced for as
                // long as this object does.
                pError = KaboomAdrioFxPlusDll.InitLib(++mi_SerialPort, kaboomKeyPressEventDelegate,
                                                                       kaboomCoinChangeEventDelegate,
                                                                       kaboomObjectDetectedEventDelegate,
                                                                       kaboomObjectNotDetectedEventDelegate);
                // If the library opens but the coin reset then fails, the library is closed and
                // mb_Ready cleared. pError is still NO_ERROR at that point, so the loop ends
                // without trying the remaining ports.
                if (pError == KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR.NO_ERROR)
                {
                    mb_Ready = true;

                    if (ResetCoins() == true)
                    {
                        // A full reset: it zeros the local ticket totals and resets the board's
                        // feeder counters.
                        ResetTicketFeeder();
                    }
                    else
                    {
                        mb_Ready = false;
                        KaboomAdrioFxPlusDllWrapper.KaboomAdrioFxPlusDll.CloseLib();
                    }
                }
            } while ((mi_SerialPort != SERIAL_PORT_MAX) && (pError != KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR.NO_ERROR));
        }
    }

    /// <summary>
    /// OnDestroy and OnApplicationQuit can both run. The mb_Ready check in CloseLib makes the
    /// second call do nothing.
    /// </summary>
    public override void OnDestroy()
    {
        CloseLib();
        base.OnDestroy();
    }

    private void OnApplicationQuit()
    {
        CloseLib();
    }

    private void CloseLib()
    {
        if (mb_Ready)
        {
            KaboomAdrioFxPlusDllWrapper.KaboomAdrioFxPlusDll.ClearOutput(65440);
            // The last count, read before the reset: the tickets owed at quit are counted from it.
            IsTicketFeederEmpty();
            KaboomAdrioFxPlusDllWrapper.KaboomAdrioFxPlusDll.ResetTicketFeeder();
            KaboomAdrioFxPlusDllWrapper.KaboomAdrioFxPlusDll.CloseLib();
            mb_Ready = false;
        }
    }

    /// <summary>
    /// Queues are drained in a fixed order each frame: buttons, coins, prize results, then ticket
    /// sending and feeder events. The whole frame is skipped while the board is not open.
    /// </summary>
    void Update()
    {
        if (mb_Ready)
        {
            // The queue is cleared only when a listener exists. Without one, events pile up and
            // are all delivered to the first listener that registers.
            if ((m_OnKeyEvent != null) && (m_ButtonEvents.Count != 0))
            {
                for (int i = 0; i < m_ButtonEvents.Count; ++i)
                {
                    m_OnKeyEvent(m_ButtonEvents[i]);
                }
                m_ButtonEvents.Clear();
            }

            if ((m_OnCoinEvent != null) && (m_CoinEvents.Count != 0))
            {
                for (int i = 0; i < m_CoinEvents.Count; ++i)
                {
                    // Only two coin counters are reported, so the third and fourth arguments are
                    // always 0.
                    m_OnCoinEvent(m_CoinEvents[i].Coins1, m_CoinEvents[i].Coins2, 0, 0);
                }
                m_CoinEvents.Clear();
            }

            if (mb_WaitForPrize == true)
            {
                // This timer only runs while a prize wait is active. OnNoObjectDetectedEvent reads
                // it to tell a miss under 5 seconds from a later one.
                m_PrizeTime += Time.deltaTime;
            }
            if (m_ObjectEvents.Count != 0)
            {
                // Any prize result cancels the 30-second timeout, even when no listener is
                // registered. In that case the list is kept, and the call repeats harmlessly each
                // frame.
                StopWaitForPrize();
                if (m_OnObjectEvent != null)
                {
                    for (int i = 0; i < m_ObjectEvents.Count; ++i)
                    {
                        m_OnObjectEvent(m_ObjectEvents[i].SlotID, m_ObjectEvents[i].b_Success, m_ObjectEvents[i].b_Defective);
                    }
                    m_ObjectEvents.Clear();
                }
            }

            if ( mb_IsGivingTicket == true)
            {
                // This timer advances only while a send is running. SendTicketsToFeeder resets it
                // whenever the counter moves and treats 6 seconds without movement as a jam.
                m_TicketJamTimer += Time.deltaTime;
            }

            if ((mb_OnFeederErrorEvent == false) && (mb_OnFeederEmptyEvent == false))
            {
                if ((mb_IsGivingTicket == false) && (mb_FeederEmpty == false) && (mb_FeederError == false))
                {
                    // This runs once the feeder reads non-empty again after an empty read. It adds
                    // the shortfall of the inside-feeder estimate in units: with
                    // m_ticketInsideFeeder 0 and a ticket value of 2, (2 - 0) * 2 = 4 units, which
                    // is two tickets.
                    if (mb_FeederWasEmpty == true)
                    {
                        mb_FeederWasEmpty = false;
                        UInt16 ui16_ticketValue = GetTicketValue();
                        m_ticketGive += (UInt16)((MAX_TICKET_INSIDE_FEEDER - m_ticketInsideFeeder) * ui16_ticketValue);
                    }

                    if (m_ticketGive > m_ticketGiven)
                    {
                        // The coroutine sets mb_IsGivingTicket before its first yield, and that
                        // part runs inside StartCoroutine. So the next frame sees the send as busy
                        // and does not start a second one.
                        StartCoroutine("SendTicketsToFeeder");
                    }
                }
            }
            else
            {
                // Empty takes priority over error, so an error raised in the same frame waits for
                // the next one. Each flag is cleared as it is delivered, whether or not a listener
                // exists.
                if ((mb_OnFeederEmptyEvent == true) && (mb_OnFeederEvents == true))
                {
                    mb_OnFeederEmptyEvent = false;
                    if (m_OnFeederEmptyEvent != null)
                    {
                        m_OnFeederEmptyEvent();
                    }
                }
                else if ((mb_OnFeederErrorEvent == true) && (mb_OnFeederEvents == true))
                {
                    mb_OnFeederErrorEvent = false;
                    if (m_OnFeederErrorEvent != null)
                    {
                        m_OnFeederErrorEvent();
                    }
                }
            }
        }
    }

    /// <summary>
    /// These are multicast events: adding the same handler twice makes it fire twice, and each
    /// removal takes off one copy.
    /// </summary>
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
    /// The board reports the whole button bitmask. XOR with the previous mask gives the changed
    /// bits; a changed bit set now is a press, otherwise a release. Example: mask 0x0, report 0x5
    /// gives operator and up presses; a following report of 0x4 gives an operator release. Events
    /// are queued in the fixed order operator, down, up, select.
    /// </summary>
    private static void OnKeyboardEvent(UInt16 aun16Button)
    {
        Int32 l_iBtnPress = aun16Button;
        Int32 l_iBtnChange = l_iBtnPress ^ m_ButtonMask;

        if ((l_iBtnChange & (Int32)AdrioFxPlusButton.BUTTON_OPERATOR) != 0)
        {
            if ((l_iBtnChange & l_iBtnPress) != 0)
            {
                m_ButtonEvents.Add(KaboomButton.Button.BUTTON_OPERATOR_PRESS);
            }
            else
            {
                m_ButtonEvents.Add(KaboomButton.Button.BUTTON_OPERATOR_RELEASE);
            }
        }

        if ((l_iBtnChange & (Int32)AdrioFxPlusButton.BUTTON_DOWN) != 0)
        {
            if ((l_iBtnChange & l_iBtnPress) != 0)
            {
                m_ButtonEvents.Add(KaboomButton.Button.BUTTON_DOWN_PRESS);
            }
            else
            {
                m_ButtonEvents.Add(KaboomButton.Button.BUTTON_DOWN_RELEASE);
            }
        }

        if ((l_iBtnChange & (Int32)AdrioFxPlusButton.BUTTON_UP) != 0)
        {
            if ((l_iBtnChange & l_iBtnPress) != 0)
            {
                m_ButtonEvents.Add(KaboomButton.Button.BUTTON_UP_PRESS);
            }
            else
            {
                m_ButtonEvents.Add(KaboomButton.Button.BUTTON_UP_RELEASE);
            }
        }

        if ((l_iBtnChange & (Int32)AdrioFxPlusButton.BUTTON_SELECT) != 0)
        {
            if ((l_iBtnChange & l_iBtnPress) != 0)
            {
                m_ButtonEvents.Add(KaboomButton.Button.BUTTON_SELECT_PRESS);
            }
            else
            {
                m_ButtonEvents.Add(KaboomButton.Button.BUTTON_SELECT_RELEASE);
            }
        }

        // The mask is static because this callback and the native delegates that call it are
        // static.
        m_ButtonMask = aun16Button;
    }

    /// <summary>
    /// The pulse count is not used. Each detection queues a success for the reported output.
    /// </summary>
    private static void OnObjectDetectedEvent(UInt16 un16Output, UInt16 un16PulseCnt)
    {
        m_ObjectEvents.Add(new ObjectEvent(un16Output, true, false));
    }

    private static void OnNoObjectDetectedEvent(UInt16 un16Output)
    {
        // This reads the singleton's prize timer. A miss under 5 seconds into the wait is marked
        // defective, and a later one is a plain failure.
        if (Singleton<KaboomAdrioFxPlus>.Instance.m_PrizeTime < 5)
            m_ObjectEvents.Add(new ObjectEvent(un16Output, false, true));
        else
            m_ObjectEvents.Add(new ObjectEvent(un16Output, false, false));
    }

    /// <summary>
    /// The board reports running totals. Only the change since the last report is queued. Example:
    /// previous (10, 0) and report (12, 0) queue the event (2, 0). The UInt16 cast wraps, so a
    /// total lower than the previous one gives a large difference.
    /// </summary>
    private static void OnCoinCountEvent(UInt16 aUn16CoinCount1, UInt16 aUn16CoinCount2)
    {
        mi_Coins.Coins1 = aUn16CoinCount1;
        mi_Coins.Coins2 = aUn16CoinCount2;

        if ((mi_Coins.Coins1 != mi_PreviousCoins.Coins1) || (mi_Coins.Coins2 != mi_PreviousCoins.Coins2))
        {
            mi_DiffCoins.Coins1 = (UInt16)(mi_Coins.Coins1 - mi_PreviousCoins.Coins1);
            mi_DiffCoins.Coins2 = (UInt16)(mi_Coins.Coins2 - mi_PreviousCoins.Coins2);
            mi_PreviousCoins.Coins1 = mi_Coins.Coins1;
            mi_PreviousCoins.Coins2 = mi_Coins.Coins2;

            if ((mi_DiffCoins.Coins1 != 0) || (mi_DiffCoins.Coins2 != 0))
            {
                m_CoinEvents.Add(new CoinCountEvent(mi_DiffCoins.Coins1, mi_DiffCoins.Coins2));
            }
        }
        // The event for this report is already queued. Past 32000 both the board and local counts
        // go back to 0, and the zeroed previous counts make the next report count from there.
        if ((mi_Coins.Coins1 > 32000) || (mi_Coins.Coins2 > 32000))
        {
            Singleton<KaboomAdrioFxPlus>.Instance.ResetCoins();
        }
    }

    /// <summary>
    /// The local counts are zeroed even when the board is not open; the method returns false in
    /// that case. The counts the board hands back through ref are ignored.
    /// </summary>
    private bool ResetCoins()
    {
        mi_PreviousCoins.Coins2 = mi_PreviousCoins.Coins1 = mi_Coins.Coins2 = mi_Coins.Coins1 = 0;
        if (mb_Ready == true)
        {
            UInt16 lUn16CoinCount1 = 0;
            UInt16 lUn16CoinCount2 = 0;
            KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR l_eReturnValue = KaboomAdrioFxPlusDll.ResetCoinCount(ref lUn16CoinCount1, ref lUn16CoinCount2);
            if (l_eReturnValue == KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR.NO_ERROR)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// i_ticket is in units, and the number of tickets is units divided by GetTicketValue. The
    /// units are recorded even when false is returned for an empty or failed feeder. Setting
    /// mb_CalculateTicketOwed makes the next GetTicketsOwed recompute.
    /// </summary>
    public bool GiveTickets(UInt16 i_ticket, bool b_finalize)
    {
        if (mb_Ready == false)
        {
            //just in case
            return false;
        }
        mb_CalculateTicketOwed = true;
        m_ticketGive += i_ticket;
        //makes sure last tick is multiple of 2
        if ((b_finalize == true) && (Singleton<OperatorMenu>.Instance.TicketValue == (int)OperatorMenu.EOptionState.TICKET_2) && ((m_ticketGive & 1) != 0))
        {
            // An odd total is raised by one, for example 7 to 8, so the TICKET_2 setting leaves no
            // unit that cannot become a ticket.
            ++m_ticketGive;
        }
        if ((mb_FeederEmpty == true) || (mb_FeederError == true))
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// This recomputes only when flagged and no send is running; otherwise it returns the cached
    /// value. It takes the board's target minus its counter, removes the inside-feeder estimate
    /// when that is at its cap of 2, and adds pending units as whole tickets. Example: target 10,
    /// counter 7, estimate 2, 6 pending units at value 2 gives 3 - 2 + 3 = 4.
    /// </summary>
    public void GetTicketsOwed(ref UInt16 i_ticket)
    {
        bool b_FeederEmpty = false;
        if ((mb_CalculateTicketOwed == true) && (mb_IsGivingTicket == false))
        {
            mb_CalculateTicketOwed = false;
            UInt16 ui16_TicketSent = 0;
            UInt16 ui16_totalTicketToFeed = 0;
            if (mb_Ready == true)
            {
                KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR l_eReturnValue = KaboomAdrioFxPlusDll.GetTicketFeederTicketToFeedCount(ref ui16_totalTicketToFeed);
                if (l_eReturnValue == KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR.NO_ERROR)
                {
                    // This also updates the empty flags as a side effect. If the target read
                    // fails, both values stay 0 and the board part adds nothing.
                    IsTicketFeederEmpty(ref ui16_TicketSent, ref b_FeederEmpty);
                }
            }
            m_ticketOwed = 0;
            if (ui16_totalTicketToFeed >= ui16_TicketSent)
            {
                m_ticketOwed = (UInt16)(ui16_totalTicketToFeed - ui16_TicketSent);
            }
            if (m_ticketInsideFeeder == MAX_TICKET_INSIDE_FEEDER)
            {
                if (m_ticketOwed >= m_ticketInsideFeeder)
                {
                    m_ticketOwed -= m_ticketInsideFeeder;
                }
            }
            // SendTicketsToFeeder only adds whole-ticket multiples to m_ticketGiven, so it never
            // passes m_ticketGive and this subtraction does not go below zero.
            UInt16 ui16_giveLeft = (UInt16)(m_ticketGive - m_ticketGiven);
            UInt16 ui16_TicketPerCredits = GetTicketValue();
            ui16_giveLeft /= ui16_TicketPerCredits;
            m_ticketOwed += ui16_giveLeft; //adds ticket not yet sent to feeder
        }
        i_ticket = m_ticketOwed;
    }

    public void GetCurrentTicketsOwed(ref UInt16 i_ticket)
    {
        // This is the remainder of the current send plus the units not yet sent, converted to
        // tickets. A counter past the target leaves no remainder.
        i_ticket = (UInt16)(m_ticketEndPointer >= m_ticketCounter ? m_ticketEndPointer - m_ticketCounter : 0);
        // Integer division drops units short of one ticket; for example, 3 units at value 2 count
        // as 1 ticket.
        UInt16 ui16_giveLeft = (UInt16)(m_ticketGive - m_ticketGiven);
        UInt16 ui16_TicketPerCredits = GetTicketValue();
        ui16_giveLeft /= ui16_TicketPerCredits;
        i_ticket += ui16_giveLeft;
    }
    private void ResetTickets()
    {
        m_ticketGive = 0; //total ticket we supposed to give from all credits
        m_ticketGiven = 0; //total ticket fed from credits
        m_ticketOwed = 0; //unspent ticket
        m_ticketInsideFeeder = 0;
        // The reset board counts from 0 again, so do these copies: a send it dropped is not owed.
        m_ticketStartPointer = m_ticketEndPointer = m_ticketCounter = 0;
    }

    /// <summary>
    /// Sending runs across frames. The coroutine reads the board's current target, raises it by the
    /// whole tickets due, then polls the counter every 0.48 seconds until the target is reached,
    /// the feeder reads empty, or a jam is detected. The result is latched into the feeder flags
    /// for Update.
    /// </summary>
    private IEnumerator SendTicketsToFeeder()
    {
        mb_IsGivingTicket = true;
        m_TicketJamTimer = 0;

        bool b_FeederEmpty = false;
        bool b_FeederError = false;
        UInt16 ui16_ticketPreviousCounter = 0;
        // The board's current target becomes the start of this send, so tickets are counted from
        // where the board already is.
        KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR o_vError = KaboomAdrioFxPlusDll.GetTicketFeederTicketToFeedCount(ref m_ticketStartPointer);
        if (o_vError == KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR.NO_ERROR)
        {
            // Only whole tickets are sent and the remainder stays pending. For example, 5 units at
            // value 2 send 2 tickets, and 1 unit is left.
            UInt16 l_ticket = (UInt16)(m_ticketGive - m_ticketGiven);
            UInt16 l_ticketValue = GetTicketValue();
            l_ticket /= l_ticketValue;
            if (l_ticket != 0)
            {
                yield return new WaitForSeconds(0.16f);

                // The target is a UInt16 sum and wraps past 65535.
                m_ticketEndPointer = (UInt16)(m_ticketStartPointer + l_ticket);
                o_vError = KaboomAdrioFxPlusDll.SetTicketFeederTicketToFeedCount(m_ticketEndPointer);
                if (o_vError == KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR.NO_ERROR)
                {
                    // The units count as given as soon as the board accepts the target, before any
                    // ticket has come out. Tickets still unfed after this show up in
                    // GetTicketsOwed through the board's target and counter.
                    m_ticketGiven += (UInt16)(l_ticket * l_ticketValue);
                    while (true)
                    {
                        yield return new WaitForSeconds(0.48f);
                        IsTicketFeederEmpty(ref m_ticketCounter, ref b_FeederEmpty);
                        // ui16_ticketPreviousCounter starts at 0, so a board counter that is
                        // already non-zero counts as movement on the first poll.
                        if ((l_ticket != 0) && (ui16_ticketPreviousCounter != m_ticketCounter))
                        {
                            b_FeederError = false;
                            m_TicketJamTimer = 0;
                            ui16_ticketPreviousCounter = m_ticketCounter;
                        }
                        else if ((b_FeederError == false) && (m_TicketJamTimer >= 6f))
                        {
                            b_FeederError = true;
                        }
                        if ((b_FeederEmpty == true) || (b_FeederError == true) || (m_ticketCounter >= m_ticketEndPointer))
                            break;
                    }
                    // The tickets fed in this send are added to the inside-feeder estimate, which
                    // is capped at 2.
                    m_ticketInsideFeeder += (UInt16)(m_ticketCounter - m_ticketStartPointer);
                    if (m_ticketInsideFeeder > MAX_TICKET_INSIDE_FEEDER)
                    {
                        m_ticketInsideFeeder = MAX_TICKET_INSIDE_FEEDER;
                    }

                    if (b_FeederEmpty == true)
                    {
                        mb_FeederEmpty = true;
                        mb_OnFeederEmptyEvent = true;
                    }
                    else if (b_FeederError == true)
                    {
                        // A partial reset keeps the ticket totals and the board's target. It clears
                        // the error flags, which is why they are set after it.
                        ResetTicketFeeder(false);
                        mb_FeederError = true;
                        mb_OnFeederErrorEvent = true;
                    }
                }
                else
                {
                    // If the target read or the target write fails, the feeder error is latched
                    // and Update raises it later.
                    mb_FeederError = true;
                    mb_OnFeederErrorEvent = true;
                }
            }
        }
        else
        {
            mb_FeederError = true;
            mb_OnFeederErrorEvent = true;
        }
        // This is cleared on every path, including when no whole ticket was due, so Update can
        // start the next send.
        mb_IsGivingTicket = false;
    }

    /// <summary>
    /// The operator option is clamped into the TICKET_1 to TICKET_2 range. Its value serves as
    /// units per ticket in every division above.
    /// </summary>
    private UInt16 GetTicketValue()
    {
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

    public Boolean IsTicketFeederBusy()
    {
        return mb_IsGivingTicket;
    }

    /// <summary>
    /// A latched error reports as empty without querying the board.
    /// </summary>
    public Boolean IsTicketFeederEmpty()
    {
        if (mb_FeederError == true)
        {
            return true;
        }
        // The count read is kept, so the tickets owed count every ticket fed so far.
        bool l_bEmpty = true;
        return IsTicketFeederEmpty(ref m_ticketCounter, ref l_bEmpty);
    }

    /// <summary>
    /// The feeder counts as empty unless the board is open, the read succeeds and the second count
    /// it returns is zero. An empty read sets mb_FeederWasEmpty, which only Update clears. The
    /// return value always equals b_Empty.
    /// </summary>
    private bool IsTicketFeederEmpty(ref UInt16 i_ticketCounter, ref bool b_Empty)
    {
        b_Empty = true;
        if (mb_Ready == true)
        {
            UInt16 l_ui16_NbrPhoto = 0;
            KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR o_vError = KaboomAdrioFxPlusDll.GetTicketFeederCount(ref i_ticketCounter, ref l_ui16_NbrPhoto);
            if ((o_vError == KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR.NO_ERROR) && (l_ui16_NbrPhoto == 0))
            {
                b_Empty = false;
            }
        }
        if (b_Empty == true)
        {
            mb_FeederEmpty = true;
            mb_FeederWasEmpty = true;
        }
        else
        {
            mb_FeederEmpty = false;
        }
        return mb_FeederEmpty;
    }

    /// <summary>
    /// Both kinds of reset clear the state flags and flag the owed count for recomputation. Pending
    /// empty or error events stay queued. Only a full reset zeros the totals and resets the board.
    /// A board failure then returns false and latches an error event. When the board is not open,
    /// false is returned without a board call.
    /// </summary>
    public Boolean ResetTicketFeeder(bool ab_FullReset = true)
    {
        Boolean l_bReturnValue = false;
        mb_FeederEmpty = false;
        mb_FeederError = false;
        mb_FeederWasEmpty = false;
        mb_CalculateTicketOwed = true;
        mb_IsGivingTicket = false;
        if(ab_FullReset == false)
        {
            return true;
        }
        ResetTickets();
        if (mb_Ready == true)
        {
            KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR l_eReturnValue = KaboomAdrioFxPlusDll.ResetTicketFeeder();
            if (l_eReturnValue == KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR.NO_ERROR)
            {
                l_bReturnValue = true;
            }
            else
            {
                mb_OnFeederErrorEvent = true;
            }
        }

        return l_bReturnValue;
    }

    /**
     * @brief Clear the selected output(s).
     **/
    public void ClearOutput(KaboomOutput.Output i_Mask)
    {
        if (mb_Ready == true)
        {
            KaboomAdrioFxPlusDllWrapper.KaboomAdrioFxPlusDll.ClearOutput((UInt16)i_Mask);
        }
    }
    /**
    * @brief Set the selected output(s).
    **/
    public void SetOutput(KaboomOutput.Output i_Mask)
    {
        if (mb_Ready == true)
        {
            KaboomAdrioFxPlusDllWrapper.KaboomAdrioFxPlusDll.SetOutput((UInt16)i_Mask);
        }
    }
    /// <summary>
    /// The result arrives later as an object event that Update delivers, or after 30 seconds as a
    /// timeout.
    /// </summary>
    public Boolean GivePrize(KaboomOutput.OutputPrize i_Slot)
    {
        KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR l_vReturnValue = KaboomAdrioFxPlusDll.StartIRDetector((UInt16)i_Slot);
        if (l_vReturnValue == KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR.NO_ERROR)
        {
            StartCoroutine("WaitForPrize");
            return true;
        }
        return false;
    }

    /// <summary>
    /// If no object event cancels this, a failure for slot 0 marked defective is queued after 30
    /// seconds. The prize timer restarts at 0 with each wait.
    /// </summary>
    IEnumerator WaitForPrize()
    {
        mb_WaitForPrize = true;
        m_PrizeTime = 0;
        yield return new WaitForSeconds(30f);
        m_ObjectEvents.Add(new ObjectEvent(0, false, true));
        mb_WaitForPrize = false;
    }

    void StopWaitForPrize()
    {
        if (mb_WaitForPrize == true)
        {
            mb_WaitForPrize = false;
            // Stopping by name matches the coroutine started by name in GivePrize.
            StopCoroutine("WaitForPrize");
        }
    }

    public void IncrementCounter(KaboomOutput.OutputExtended i_CounterId)
    {
        StartCoroutine(IncrementMechanicalCounter(i_CounterId));
    }

    /// <summary>
    /// This pulses the output for one second. If two pulses overlap on the same counter, the first
    /// one to finish clears the output.
    /// </summary>
    IEnumerator IncrementMechanicalCounter(KaboomOutput.OutputExtended i_CounterId)
    {
        KaboomAdrioFxPlusDll.SetExtendedOutput((UInt16)i_CounterId);
        yield return new WaitForSeconds(1f);
        KaboomAdrioFxPlusDll.ClearExtendedOutput((UInt16)i_CounterId);
    }

    // PRIVATE VARIABLES

    private int mi_SerialPort;

    private Boolean mb_Ready;
    /// <summary>
    /// These bound the port search in _Initialize, with SERIAL_PORT_MAX as the last port tried.
    /// </summary>
    private const int SERIAL_PORT_MIN = 2;
    private const int SERIAL_PORT_MAX = 19;

    public delegate void OnKeyEvent(KaboomButton.Button aun16Button);

    public delegate void OnCoinEvent(UInt16 aUn16CoinCount1, UInt16 aUn16CoinCount2, UInt16 aUn16CoinCount3, UInt16 aUn16CoinCount4);

    public delegate void OnFeederErrorEvent();
    public delegate void OnFeederEmptyEvent();

    public delegate void OnObjectEvent(UInt16 aun16SlotID, Boolean b_Success, Boolean b_Defective);

    private event OnKeyEvent m_OnKeyEvent;
    private event OnCoinEvent m_OnCoinEvent;
    private event OnFeederErrorEvent m_OnFeederErrorEvent;
    private event OnFeederEmptyEvent m_OnFeederEmptyEvent;
    private event OnObjectEvent m_OnObjectEvent;

    /// <summary>
    /// The bit values match the bitmask that OnKeyboardEvent receives from the board.
    /// </summary>
    private enum AdrioFxPlusButton
    {
        BUTTON_NONE = 0x0,
        BUTTON_OPERATOR = 0x1,
        BUTTON_DOWN = 0x2,
        BUTTON_UP = 0x4,
        BUTTON_SELECT = 0x8,
    }

    private KaboomAdrioFxPlusDll.FuncKaboomKeyboardEvent kaboomKeyPressEventDelegate = new KaboomAdrioFxPlusDll.FuncKaboomKeyboardEvent(OnKeyboardEvent);
    private KaboomAdrioFxPlusDll.FuncKaboomCoinEvent kaboomCoinChangeEventDelegate = new KaboomAdrioFxPlusDll.FuncKaboomCoinEvent(OnCoinCountEvent);
    private KaboomAdrioFxPlusDll.FuncKaboomObjectDetectedEvent kaboomObjectDetectedEventDelegate = new KaboomAdrioFxPlusDll.FuncKaboomObjectDetectedEvent(OnObjectDetectedEvent);
    private KaboomAdrioFxPlusDll.FuncKaboomObjectNotDetectedEvent kaboomObjectNotDetectedEventDelegate = new KaboomAdrioFxPlusDll.FuncKaboomObjectNotDetectedEvent(OnNoObjectDetectedEvent);

    /// <summary>
    /// These are static because the static native callbacks update them. mi_PreviousCoins holds the
    /// last reported totals.
    /// </summary>
    private static CoinCount mi_Coins = new CoinCount();
    private static CoinCount mi_PreviousCoins = new CoinCount();
    private static CoinCount mi_DiffCoins = new CoinCount();

    /// <summary>
    /// These are filled by the native callbacks and emptied in Update, which also invokes the
    /// listeners.
    /// </summary>
    private static List<KaboomButton.Button> m_ButtonEvents = new List<KaboomButton.Button>();
    private static List<CoinCountEvent> m_CoinEvents = new List<CoinCountEvent>();
    private static List<ObjectEvent> m_ObjectEvents = new List<ObjectEvent>();

    /// <summary>
    /// m_ticketGive and m_ticketGiven are in units, while m_ticketOwed and m_ticketInsideFeeder are
    /// in tickets.
    /// </summary>
    private UInt16 m_ticketGive;
    private UInt16 m_ticketGiven;
    private UInt16 m_ticketOwed;
    private UInt16 m_ticketInsideFeeder;
    private const int MAX_TICKET_INSIDE_FEEDER = 2;
    private Boolean mb_CalculateTicketOwed;
    private Boolean mb_IsGivingTicket;
    /// <summary>
    /// These are local copies of the board's feed counter and of the target at the start and end of
    /// the current send.
    /// </summary>
    private UInt16 m_ticketCounter;
    private UInt16 m_ticketStartPointer;
    private UInt16 m_ticketEndPointer;
    private Boolean mb_FeederEmpty;
    private Boolean mb_FeederError;
    private Boolean mb_FeederWasEmpty;

    private Boolean mb_OnFeederEvents;
    /// <summary>
    /// These are set by the feeder logic and cleared by Update when it raises the matching
    /// callback.
    /// </summary>
    private Boolean mb_OnFeederEmptyEvent;
    private Boolean mb_OnFeederErrorEvent;

    private float m_TicketJamTimer;
    private static Int32 m_ButtonMask;

    /// <summary>
    /// m_PrizeTime is seconds since the last GivePrize started a wait. mb_WaitForPrize is true
    /// while that wait runs.
    /// </summary>
    private float m_PrizeTime;
    private Boolean mb_WaitForPrize;

    private class KeyPadEvent
    {
        public UInt16 KeyPressed;
        public KeyPadEvent(UInt16 k)
        {
            KeyPressed = k;
        }
    }

    private class CoinCount
    {
        public UInt16 Coins1;
        public UInt16 Coins2;
    }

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

    /// <summary>
    /// SlotID is the output the board reported; it is 0 for a timeout. b_Defective marks a miss
    /// under 5 seconds or a timeout.
    /// </summary>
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
}
