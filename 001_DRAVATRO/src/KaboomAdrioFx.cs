/*
 * Drives an arcade I/O board through a native wrapper: it finds the board on a serial port, polls
 * its keypad and coin counters, and feeds tickets. Update polls coins and buttons every few frames
 * and turns counter changes into callbacks that the game registers. Ticket requests build up
 * through GiveTickets, and the SendTicketsToFeeder coroutine pushes them to the board by raising
 * the board's feed target, then watching the fed counter until the feed finishes, the feeder runs
 * empty or it jams. Empty and error states are kept as flags and reported to the game from Update,
 * and no new send starts while either report is pending. Hardware access depends on mb_Ready,
 * which only a successful InitLib sets and CloseLib clears.
 */
using System;
using System.Collections;
using DRAVATRO;
using UnityEngine;
using KaboomAdrioFxDllWrapper;

public class KaboomAdrioFx : Singleton<KaboomAdrioFx>
{
    public delegate void OnKeyEvent(KaboomButton.Button aun16Button);
    /// <summary>
    /// Only the first two counts are ever filled; CheckCoins passes 0 for the last two.
    /// </summary>
    public delegate void OnCoinEvent(ushort aUn16CoinCount1, ushort aUn16CoinCount2, ushort aUn16CoinCount3, ushort aUn16CoinCount4);
    public delegate void OnFeederErrorEvent();
    public delegate void OnFeederEmptyEvent();

    /// <summary>
    /// Set only when InitLib succeeds on some port, and cleared by CloseLib. The DLL calls outside
    /// SendTicketsToFeeder check it, and that coroutine is only started from Update under the same
    /// check.
    /// </summary>
    bool mb_Ready = false;
    int mi_UpdateCount = 0;

    /// <summary>
    /// Incremented before each InitLib call, so the first port tried is SERIAL_PORT_MIN + 1; after
    /// a success it holds the port that answered.
    /// </summary>
    int mi_SerialPort = SERIAL_PORT_MIN;
    const int SERIAL_PORT_MIN = 2;
    const int SERIAL_PORT_MAX = 19;

    /// <summary>
    /// Requested and handed-over totals, in the game's units. (m_ticketGive - m_ticketGiven) /
    /// GetTicketValue() is the number of physical tickets still to send, and the remainder of that
    /// division stays pending. Both totals wrap as UInt16.
    /// </summary>
    ushort m_ticketGive = 0;
    ushort m_ticketGiven = 0;
    /// <summary>
    /// Cached result of GetTicketsOwed, recomputed only when mb_CalculateTicketOwed is set.
    /// </summary>
    ushort m_ticketOwed = 0;
    /// <summary>
    /// Tickets counted out by the board since the last full reset, capped at
    /// MAX_TICKET_INSIDE_FEEDER. GetTicketsOwed subtracts it, and the top-up after an empty feeder
    /// adds back the shortfall to the cap.
    /// </summary>
    ushort m_ticketInsideFeeder = 0;
    const int MAX_TICKET_INSIDE_FEEDER = 2;

    /// <summary>
    /// Set by GiveTickets and ResetTicketFeeder, and cleared once GetTicketsOwed has recomputed.
    /// </summary>
    bool mb_CalculateTicketOwed = false;
    /// <summary>
    /// True while SendTicketsToFeeder runs; Update starts no second coroutine while it is set, and
    /// the jam timer advances only while it is set.
    /// </summary>
    bool mb_IsGivingTicket = false;

    /// <summary>
    /// Local copies of the board's fed-ticket counter and of the feed target read before and set
    /// during the last send; GetCurrentTicketsOwed works from these alone, without asking the
    /// board.
    /// </summary>
    ushort m_ticketCounter = 0;
    ushort m_ticketStartPointer = 0;
    ushort m_ticketEndPointer = 0;
    /// <summary>
    /// mb_FeederEmpty and mb_FeederError block sending in Update; mb_FeederWasEmpty records that an
    /// empty read happened, so the next send first tops up the tickets that were in the feeder.
    /// </summary>
    bool mb_FeederEmpty = false;
    bool mb_FeederError = false;
    bool mb_FeederWasEmpty = false;

    /// <summary>
    /// Gate for delivering feeder callbacks; the two flags after it are pending reports that Update
    /// delivers and clears one per frame, empty before error.
    /// </summary>
    bool mb_OnFeederEvents = false;
    bool mb_OnFeederEmptyEvent = false;
    bool mb_OnFeederErrorEvent = false;

    /// <summary>
    /// Seconds spent giving tickets since the feed counter last moved; SendTicketsToFeeder treats 6
    /// seconds as a jam.
    /// </summary>
    float m_TicketJamTimer = 0.0f;

    class KeyPadEvent
    {
        public UInt16 KeyPressed;
        public KeyPadEvent(UInt16 k)
        {
            KeyPressed = k;
        }
    };

    /// <summary>
    /// Holds the two coin slot counters; the three static instances are the last board read, the
    /// last reported read and their difference.
    /// </summary>
    class CoinCount
    {
        public UInt16 Coins1;
        public UInt16 Coins2;
    }
    static CoinCount mi_Coins = new CoinCount();
    static CoinCount mi_PreviousCoins = new CoinCount();
    static CoinCount mi_DiffCoins = new CoinCount();

    class CoinCountEvent
    {
        public UInt16 Count1;
        public UInt16 Count2;
        public CoinCountEvent(UInt16 s1, UInt16 s2)
        {
            Count1 = s1; Count2 = s2;
        }
    }

    class ObjDetectEvent
    {
        public UInt16 slot;
        public UInt16 pulseCnt;
        public ObjDetectEvent(UInt16 s, UInt16 p)
        {
            slot = s;
            pulseCnt = p;
        }
    }

    class ObjNotDetectEvent
    {
        public UInt16 slot;
        public Boolean defective;
        public ObjNotDetectEvent(UInt16 s, Boolean o)
        {
            slot = s;
            defective = o;
        }
    }

    /// <summary>
    /// Previous and current keypad press counters; a button is reported when its count differs
    /// between the two.
    /// </summary>
    KaboomAdrioFxDll.KaboomKeypad m_LastKeyCount;
    KaboomAdrioFxDll.KaboomKeypad m_CurrentKeyCount;
    

    event OnKeyEvent m_OnKeyEvent;
    event OnCoinEvent m_OnCoinEvent;
    event OnFeederErrorEvent m_OnFeederErrorEvent;
    event OnFeederEmptyEvent m_OnFeederEmptyEvent;

    /// <summary>
    /// While false, feeder empty and error reports stay pending, and because they are pending no
    /// tickets are sent.
    /// </summary>
    public bool SetFeederEvents
    {
        set { mb_OnFeederEvents = value; }
    }

    /// <summary>
    /// Local state is zeroed first; mb_Ready is false here, so ResetCoins and ResetTicketFeeder
    /// touch no hardware. _Initialize then repeats the resets against the board once it is found.
    /// </summary>
    public override void Awake()
    {
        mb_Ready = false;
        mi_UpdateCount = 0;

        mi_SerialPort = SERIAL_PORT_MIN;

        ResetCoins();
        ResetTickets();
        ResetTicketFeeder();
        mb_OnFeederEvents = true;

        mb_OnFeederErrorEvent = false;
        mb_OnFeederEmptyEvent = false;

        m_TicketJamTimer = 0.0f;

        m_LastKeyCount.un8UpButtonPressCount = 0;
        m_LastKeyCount.un8DownButtonPressCount = 0;
        m_LastKeyCount.un8SelectButtonPressCount = 0;
        m_LastKeyCount.un8OperatorButtonPressCount = 0;

        m_CurrentKeyCount.un8UpButtonPressCount = 0;
        m_CurrentKeyCount.un8DownButtonPressCount = 0;
        m_CurrentKeyCount.un8SelectButtonPressCount = 0;
        m_CurrentKeyCount.un8OperatorButtonPressCount = 0;

        _Initialize();

        m_DontDestroyOnLoad = true;

        base.Awake();
    }


    /// <summary>
    /// Tries InitLib on ports 3 through 19 in turn and stops at the first that returns NO_ERROR. On
    /// success the board's coin and ticket counters are reset and the keypad counts are read once,
    /// so presses made before start are not reported as new. If every port fails, mb_Ready stays
    /// false and all polling is skipped.
    /// </summary>
    void _Initialize()
    {
        KaboomAdrioFxDll.KABOOM_DLL_ERROR vError = KaboomAdrioFxDll.KABOOM_DLL_ERROR.NO_ERROR;

        if (!mb_Ready)
        {
            mi_SerialPort = SERIAL_PORT_MIN;
            do
            {
                vError = KaboomAdrioFxDll.InitLib(++mi_SerialPort);
            } while (mi_SerialPort != SERIAL_PORT_MAX && vError != KaboomAdrioFxDll.KABOOM_DLL_ERROR.NO_ERROR);

            if (vError == KaboomAdrioFxDll.KABOOM_DLL_ERROR.NO_ERROR)
            {
                mb_Ready = true;
                ResetCoins();
                ResetTicketFeeder();
                UpdateButtonCounts();
            }
        }
    }
   
    public override void OnDestroy()
    {
        CloseLib();
        base.OnDestroy();
    }

    void OnApplicationQuit()
    {
        CloseLib();
    }

    /// <summary>
    /// Whichever of OnApplicationQuit and OnDestroy runs second finds mb_Ready false and does
    /// nothing.
    /// </summary>
    void CloseLib()
    {
        if (mb_Ready)
        {
            // The last count, read before the reset: the tickets owed at quit are counted from it.
            IsTicketFeederEmpty();
            KaboomAdrioFxDll.ResetTicketFeeder();
            KaboomAdrioFxDll.CloseLib();
            mb_Ready = false;
        }
    }

    void Update()
    {
        if (mb_Ready)
        {
            // only check buttons and coin every X updates
            mi_UpdateCount++;
            // With the increment above the counter rises by two per frame, so it reaches 30 on the
            // 15th frame, and coins and buttons are polled every 15 frames.
            if (++mi_UpdateCount == 30)
            {
                mi_UpdateCount = 0;

                CheckCoins();
                CheckButtons();
            }
                        
            if( mb_IsGivingTicket )
            {
                m_TicketJamTimer += Time.deltaTime;
            }

            // Pending feeder reports take priority: while either is set, no new send starts.
            if( !mb_OnFeederErrorEvent && !mb_OnFeederEmptyEvent  )
            {
                if (!mb_IsGivingTicket && !mb_FeederEmpty && !mb_FeederError)
                {
                    // Reached only once a later read finds the feeder not empty, since
                    // mb_FeederEmpty must be false here. With 1 ticket counted inside and a ticket
                    // value of 1, (2 - 1) × 1 = 1 is added to m_ticketGive.
                    if (mb_FeederWasEmpty)
                    {
                        mb_FeederWasEmpty = false;

                        // give the leftover tickets
                        UInt16 ticketValue = GetTicketValue();
                        m_ticketGive += (UInt16)((MAX_TICKET_INSIDE_FEEDER - m_ticketInsideFeeder) * ticketValue);
                    }

                    // The coroutine divides by the ticket value, so a difference smaller than that
                    // value starts a send that ends at once without feeding.
                    if (m_ticketGive > m_ticketGiven)
                    {
                        StartCoroutine("SendTicketsToFeeder");
                    }
                }
            }
            else
            {
                // Empty is reported before error. The flag is cleared even when no callback is
                // registered, but it stays set while mb_OnFeederEvents is false.
                if (mb_OnFeederEmptyEvent && mb_OnFeederEvents)
                {
                    mb_OnFeederEmptyEvent = false;

                    // send the feeder empty event to the game
                    if (m_OnFeederEmptyEvent != null)
                    {
                        m_OnFeederEmptyEvent();
                    }
                }
                else
                {
                    if (mb_OnFeederErrorEvent && mb_OnFeederEvents)
                    {
                        mb_OnFeederErrorEvent = false;

                        // send the feeder error event to the game
                        if (m_OnFeederErrorEvent != null)
                        {
                            m_OnFeederErrorEvent();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Callbacks are multicast: registering the same delegate twice calls it twice, and
    /// unregistering removes one copy.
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

    /// <summary>
    /// Raises one call per changed button, in the order up, down, operator, select, whatever the
    /// size of the change, so several presses between polls give one event. Counts advance even
    /// when nobody is registered, so presses made then are not reported later.
    /// </summary>
    void CheckButtons()
    {
        UpdateButtonCounts();

        if (m_OnKeyEvent != null)
        {
            if (m_CurrentKeyCount.un8UpButtonPressCount != m_LastKeyCount.un8UpButtonPressCount)
            {
                m_OnKeyEvent(KaboomButton.Button.BUTTON_UP_PRESS);
            }

            if (m_CurrentKeyCount.un8DownButtonPressCount != m_LastKeyCount.un8DownButtonPressCount)
            {
                m_OnKeyEvent(KaboomButton.Button.BUTTON_DOWN_PRESS);
            }

            if (m_CurrentKeyCount.un8OperatorButtonPressCount != m_LastKeyCount.un8OperatorButtonPressCount)
            {
                m_OnKeyEvent(KaboomButton.Button.BUTTON_OPERATOR_PRESS);
            }

            if (m_CurrentKeyCount.un8SelectButtonPressCount != m_LastKeyCount.un8SelectButtonPressCount)
            {
                m_OnKeyEvent(KaboomButton.Button.BUTTON_SELECT_PRESS);
            }
        }
    }

    /// <summary>
    /// Current is shifted into last before reading, so last always holds the previous poll. A
    /// failed read, or a call with mb_Ready false, leaves current unchanged; last then equals
    /// current and nothing is reported.
    /// </summary>
    void UpdateButtonCounts()
    {
        m_LastKeyCount.un8UpButtonPressCount = m_CurrentKeyCount.un8UpButtonPressCount;
        m_LastKeyCount.un8DownButtonPressCount = m_CurrentKeyCount.un8DownButtonPressCount;
        m_LastKeyCount.un8OperatorButtonPressCount = m_CurrentKeyCount.un8OperatorButtonPressCount;
        m_LastKeyCount.un8SelectButtonPressCount = m_CurrentKeyCount.un8SelectButtonPressCount;

        if (mb_Ready)
        {
            KaboomAdrioFxDll.KaboomKeypad vKeyPadCounts = new KaboomAdrioFxDll.KaboomKeypad();
            vKeyPadCounts.un8UpButtonPressCount = 0;
            vKeyPadCounts.un8DownButtonPressCount = 0;
            vKeyPadCounts.un8OperatorButtonPressCount = 0;
            vKeyPadCounts.un8SelectButtonPressCount = 0;
            KaboomAdrioFxDll.KABOOM_DLL_ERROR vError = KaboomAdrioFxDll.GetKeypadCount(ref vKeyPadCounts);
            if (vError == KaboomAdrioFxDll.KABOOM_DLL_ERROR.NO_ERROR)
            {
                m_CurrentKeyCount.un8UpButtonPressCount = vKeyPadCounts.un8UpButtonPressCount;
                m_CurrentKeyCount.un8DownButtonPressCount = vKeyPadCounts.un8DownButtonPressCount;
                m_CurrentKeyCount.un8OperatorButtonPressCount = vKeyPadCounts.un8OperatorButtonPressCount;
                m_CurrentKeyCount.un8SelectButtonPressCount = vKeyPadCounts.un8SelectButtonPressCount;
            }
        }
    }

    /// <summary>
    /// The board counts are cumulative; the UInt16 subtraction gives the coins added since the last
    /// report and wraps modulo 65536.
    /// </summary>
    void CheckCoins()
    {
        if (mb_Ready)
        {
            KaboomAdrioFxDll.KABOOM_DLL_ERROR vError = KaboomAdrioFxDll.GetCurrentCoinCount(
                                                            ref mi_Coins.Coins1,
                                                            ref mi_Coins.Coins2);

            if (vError == KaboomAdrioFxDll.KABOOM_DLL_ERROR.NO_ERROR)
            {
                if (mi_PreviousCoins.Coins1 != mi_Coins.Coins1 ||
                    mi_PreviousCoins.Coins2 != mi_Coins.Coins2)
                {
                    // Example: previous 5 and 0, with a read of 7 and 1, gives a callback with 2,
                    // 1, 0, 0.
                    mi_DiffCoins.Coins1 = (UInt16)(mi_Coins.Coins1 - mi_PreviousCoins.Coins1);
                    mi_DiffCoins.Coins2 = (UInt16)(mi_Coins.Coins2 - mi_PreviousCoins.Coins2);

                    mi_PreviousCoins.Coins1 = mi_Coins.Coins1;
                    mi_PreviousCoins.Coins2 = mi_Coins.Coins2;

                    if (m_OnCoinEvent != null)
                    {
                        m_OnCoinEvent(mi_DiffCoins.Coins1, mi_DiffCoins.Coins2, 0, 0);
                    }
                }

                // Above 32000 on either slot, both the local copies and the board counters go back
                // to 0, so later differences start from zero.
                if (mi_Coins.Coins1 > 32000 || mi_Coins.Coins2 > 32000)
                {
                    KaboomAdrioFx.Instance.ResetCoins();
                }
            }
        }
    }

    /// <summary>
    /// Local copies are zeroed whatever happens; returns true only when the board is ready and its
    /// reset succeeds. ResetCoinCount receives the current counters by reference.
    /// </summary>
    bool ResetCoins()
    {
        mi_PreviousCoins.Coins2 = mi_Coins.Coins2 = mi_PreviousCoins.Coins1 = mi_Coins.Coins1 = 0;
        if (mb_Ready)
        {
            KaboomAdrioFxDll.KABOOM_DLL_ERROR vError = KaboomAdrioFxDll.ResetCoinCount(
                                                            ref mi_Coins.Coins1,
                                                            ref mi_Coins.Coins2);

            if (vError == KaboomAdrioFxDll.KABOOM_DLL_ERROR.NO_ERROR)
            {
                return true;
            }
        }
        return false;
    }

    // from the game
    public bool GiveTickets(UInt16 i_ticket, bool b_finalize)
    {
        // Only accumulates; Update sends the tickets later. When the board is not ready, nothing
        // is added. When the feeder is empty or in error, the amount is still added and false is
        // returned, so those tickets wait until the feeder is usable.
        if (!mb_Ready)
        {
            return false;
        }

        mb_CalculateTicketOwed = true;

        m_ticketGive += i_ticket;

        // The check applies to the running total, not just this call's amount: under the TICKET_2
        // setting with b_finalize, an odd total of 5 becomes 6.
        if (b_finalize && OperatorMenu.Instance.TicketValue == (int)OperatorMenu.EOptionState.TICKET_2)
        {
            // odd amount of tickets are rounded
            if ((m_ticketGive & 0x01) != 0) // check if it is odd
            {
                m_ticketGive++; // round up
            }
        }

        if (mb_FeederEmpty || mb_FeederError)
        {
            return false;
        }

        return true;
    }

    // from the game
    public void GetTicketsOwed(ref UInt16 i_ticket)
    {
        bool bFeederEmpty = false;

        // Recomputed only after GiveTickets or ResetTicketFeeder set the flag and no send is
        // running; otherwise the cached value is returned. The read below also updates
        // mb_FeederEmpty.
        if (mb_CalculateTicketOwed && !mb_IsGivingTicket)
        {
            mb_CalculateTicketOwed = false;


            // Get tickets owed from the feeder
            UInt16 ticketCounterNow = 0;
            UInt16 ticketStartPointer = 0;
            if (mb_Ready)
            {
                KaboomAdrioFxDll.KABOOM_DLL_ERROR vError = KaboomAdrioFxDll.GetTicketFeederTicketToFeedCount(ref ticketStartPointer);
                if (vError == KaboomAdrioFxDll.KABOOM_DLL_ERROR.NO_ERROR)
                {
                    IsTicketFeederEmpty(ref ticketCounterNow, ref bFeederEmpty);
                }
            }

            m_ticketOwed = 0;
            // Tickets the board still has to count out: target minus counter, or 0 when the
            // counter is at or past the target. If the target read fails, both values stay 0 and
            // this part is 0.
            if (ticketStartPointer >= ticketCounterNow)
            {
                m_ticketOwed = (UInt16)(ticketStartPointer - ticketCounterNow);
            }

            // Remove the number of tickets in the feeder
            if (m_ticketInsideFeeder == MAX_TICKET_INSIDE_FEEDER)
            {
                // Example: target 10, counter 6 and two inside gives 4 - 2 = 2.
                if (m_ticketOwed >= m_ticketInsideFeeder)
                {
                    m_ticketOwed -= m_ticketInsideFeeder;
                }               
            }

            // get the leftover
            UInt16 leftOver = (UInt16)(m_ticketGive - m_ticketGiven);
            // get ticket value
            UInt16 ticketValue = GetTicketValue();

            // The remainder of this division is not counted as owed.
            leftOver /= ticketValue;

            // Example: give 9, given 6 and a ticket value of 1 add 3 to the 2 above, for 5 owed.
            m_ticketOwed += leftOver;
        }

        i_ticket = m_ticketOwed;
    }

    // get the current tickets still to be given
    public void GetCurrentTicketsOwed(ref UInt16 i_ticket)
    {
        // get the tickets still being fed to the player; a counter past the target owes none
        i_ticket = (UInt16)(m_ticketEndPointer >= m_ticketCounter ? m_ticketEndPointer - m_ticketCounter : 0);

        // added with the left over stuff
        UInt16 leftOver = (UInt16)(m_ticketGive - m_ticketGiven);
        UInt16 ticketValue = GetTicketValue();
        leftOver /= ticketValue;

        // Example: end 12, counter 9, give 4 and given 4 gives 3 + 0 = 3.
        i_ticket += leftOver;
    }

    void ResetTickets()
    {
        // Also drops requests not yet sent. Called from Awake and from a full ResetTicketFeeder.
        m_ticketGive = 0;
        m_ticketGiven = 0;
        m_ticketOwed = 0;
        m_ticketInsideFeeder = 0;
        // The reset board counts from 0 again, so do these copies: a send it dropped is not owed.
        m_ticketStartPointer = m_ticketEndPointer = m_ticketCounter = 0;
    }

    /// <summary>
    /// Reads the board's current target as the start, raises the target by the whole tickets
    /// pending, then polls the fed counter every 0.48 s. It stops when the counter reaches the new
    /// target, the feeder reads empty, or the counter has not moved for 6 s of jam timer.
    /// </summary>
    IEnumerator SendTicketsToFeeder()
    {
        mb_IsGivingTicket = true;
        m_TicketJamTimer = 0.0f;

        bool bFeederEmpty = false;
        bool bFeederError = false;

        UInt16 ticketPreviousCounter = 0;

        KaboomAdrioFxDll.KABOOM_DLL_ERROR vError = KaboomAdrioFxDll.GetTicketFeederTicketToFeedCount(ref m_ticketStartPointer);
        if (vError == KaboomAdrioFxDll.KABOOM_DLL_ERROR.NO_ERROR)
        {
            UInt16 ticket = (UInt16)(m_ticketGive - m_ticketGiven);
            UInt16 ticketValue = GetTicketValue();
            // The remainder stays in m_ticketGive - m_ticketGiven for a later send.
            ticket /= ticketValue;

            if (ticket != 0)
            {
                yield return new WaitForSeconds(0.16f);
                // Example: start 10 with 3 pending gives a target of 13.
                m_ticketEndPointer = (UInt16)(m_ticketStartPointer + ticket);
                vError = KaboomAdrioFxDll.SetTicketFeederTicketToFeedCount(m_ticketEndPointer);

                if (vError == KaboomAdrioFxDll.KABOOM_DLL_ERROR.NO_ERROR)
                {
                    // Counted as given as soon as the board accepts the target, before any ticket
                    // comes out; GetTicketsOwed finds these through the board's target minus
                    // counter.
                    m_ticketGiven += (UInt16)(ticket * ticketValue);

                    do
                    {
                        // wait till tickets are given
                        yield return new WaitForSeconds(0.48f);

                        // controlled by the kaboom for this
                        IsTicketFeederEmpty(ref m_ticketCounter, ref bFeederEmpty);

                        // Any change of the counter counts as progress and restarts the jam timer,
                        // which Update advances.
                        if (ticket != 0 && ticketPreviousCounter != m_ticketCounter)
                        {
                            bFeederError = false;
                            m_TicketJamTimer = 0.0f;

                            ticketPreviousCounter = m_ticketCounter;
                        }
                        else if (!bFeederError && m_TicketJamTimer >= 6.0f)
                        {
                            bFeederError = true;
                        }

                    } while (!bFeederEmpty && !bFeederError && m_ticketCounter < m_ticketEndPointer);

                    // Adds what this send counted out, then caps it: start 10 and counter 13 add
                    // 3, held at 2.
                    m_ticketInsideFeeder += (UInt16)(m_ticketCounter - m_ticketStartPointer);

                    if (m_ticketInsideFeeder > MAX_TICKET_INSIDE_FEEDER)
                    {
                        m_ticketInsideFeeder = MAX_TICKET_INSIDE_FEEDER;
                    }

                    // Empty takes precedence over error; either one sets a pending report, which
                    // stops further sends until Update delivers it.
                    if (bFeederEmpty)
                    {
                        mb_FeederEmpty = true;
                        mb_OnFeederEmptyEvent = true;
                    }
                    else if (bFeederError)
                    {
                        // A partial reset: the tickets still owed and the board's target are kept.
                        // It clears mb_FeederError, so the error flags must be set after it, not
                        // before.
                        ResetTicketFeeder(false);
                        mb_FeederError = true;
                        mb_OnFeederErrorEvent = true;
                    }
                }
                else
                {
                    // The board refused the target; m_ticketGiven is not advanced, so the tickets
                    // stay pending.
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

        // Reached on every path, including a zero ticket count, so Update may start the next send.
        mb_IsGivingTicket = false;
    }

    UInt16 GetTicketValue()
    {
        // Out-of-range saved settings (and the 0 read before the settings are loaded) are clamped to
        // TICKET_1..TICKET_2, so every divisor stays in that range.
        UInt16 ticketValue = (UInt16) OperatorMenu.Instance.TicketValue;

        if (ticketValue < (UInt16)OperatorMenu.EOptionState.TICKET_1)
        {
            ticketValue = (UInt16)OperatorMenu.EOptionState.TICKET_1;
        }
        else if (ticketValue > (UInt16)OperatorMenu.EOptionState.TICKET_2)
        {
            ticketValue = (UInt16)OperatorMenu.EOptionState.TICKET_2;
        }

        return ticketValue;
    }

    // from the game
    public bool IsTicketFeederBusy()
    {
        return mb_IsGivingTicket;
    }

    // from the game, get the status of the feeder
    public bool IsTicketFeederEmpty()
    {
        // An error reads as empty without asking the board; only ResetTicketFeeder clears
        // mb_FeederError.
        if (mb_FeederError)
        {
            return true;
        }

        // The count read is kept, so the tickets owed count every ticket fed so far.
        bool bFeederEmpty = true;
        return IsTicketFeederEmpty(ref m_ticketCounter, ref bFeederEmpty);
    }

    bool IsTicketFeederEmpty(ref UInt16 i_ticketCounter, ref bool b_Empty)
    {
        // Empty unless the board is ready, the read succeeds and its detect value is 0. A failed
        // read therefore counts as empty and sets mb_FeederWasEmpty, which later triggers the
        // top-up in Update.
        b_Empty = true;

        if (mb_Ready)
        {
            UInt16 ticketDetecting = 0;
            KaboomAdrioFxDll.KABOOM_DLL_ERROR error = KaboomAdrioFxDll.GetTicketFeederCount(ref i_ticketCounter, ref ticketDetecting);
            if (error == KaboomAdrioFxDll.KABOOM_DLL_ERROR.NO_ERROR && ticketDetecting == 0)
            {
                b_Empty = false;
            }
        }

        if (b_Empty)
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
    /// Clears the status flags and marks the owed count for recomputing. mb_IsGivingTicket is
    /// cleared, but a running coroutine is not stopped. The partial form stops there and returns
    /// true. The full form also drops all ticket bookkeeping and resets the board; it returns false
    /// when the board is not ready or the reset fails, and a failure raises an error report without
    /// setting mb_FeederError.
    /// </summary>
    public bool ResetTicketFeeder( bool ab_FullReset = true)
    {
        bool bRet = false;

        // clear the feeder status
        mb_FeederEmpty = false;
        mb_FeederError = false;
        mb_FeederWasEmpty = false;

        mb_CalculateTicketOwed = true;
        mb_IsGivingTicket = false;

        if( ab_FullReset == false )
        {
            return true;
        }

        ResetTickets();

        if (mb_Ready)
        {
            KaboomAdrioFxDll.KABOOM_DLL_ERROR vError = KaboomAdrioFxDll.ResetTicketFeeder();

            if (vError == KaboomAdrioFxDll.KABOOM_DLL_ERROR.NO_ERROR)
            {
                bRet = true;
            }
            else
            {
                mb_OnFeederErrorEvent = true;
            }
        }

        return bRet;
    }
}
