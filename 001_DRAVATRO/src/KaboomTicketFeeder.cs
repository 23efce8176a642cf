using System;
using KaboomAdrioFxPlusFourFeedersDllWrapper;

/// <summary>
/// One ticket feeder of the multi-feeder boards (KaboomAdrioFxPlusTwoFeeders,
/// KaboomAdrioFxPlusFourFeeders), driven through the per-feeder calls of the four-feeder library.
/// The payout is KaboomAdrioFxPlus's: amounts are queued in units (a ticket is worth the operator
/// ticket value, 1 or 2 units), sent to the board as an absolute target (start + tickets), and the
/// feeder counter is polled until it reaches the target, the feeder runs empty, or the counter stops
/// moving for 6 seconds (a jam). The board classes are not scene objects, so instead of a coroutine
/// the send is a small state machine that the board's Update steps every frame.
/// </summary>
internal class KaboomTicketFeeder
{
    private const int MAX_TICKET_INSIDE_FEEDER = 2;
    private const float SET_TARGET_DELAY = 0.16f;
    private const float POLL_DELAY = 0.48f;
    private const float JAM_TIME = 6.0f;

    private enum SendStep
    {
        Idle,
        SetTarget,
        Poll
    }

    /// <summary>
    /// Set by the board once its library is open; while false no board call is made.
    /// </summary>
    public bool m_Ready;

    // The feeder id on the board, from 1 to 4.
    private UInt16 m_FeederId;

    private UInt16 m_ticketGive;
    private UInt16 m_ticketGiven;
    private UInt16 m_ticketOwed;
    private UInt16 m_ticketInsideFeeder;
    private Boolean mb_CalculateTicketOwed;
    private Boolean mb_IsGivingTicket;
    private UInt16 m_ticketCounter;
    private UInt16 m_ticketStartPointer;
    private UInt16 m_ticketEndPointer;
    private Boolean mb_FeederEmpty;
    private Boolean mb_FeederError;
    private Boolean mb_FeederWasEmpty;

    private Boolean mb_OnFeederEmptyEvent;
    private Boolean mb_OnFeederErrorEvent;

    private float m_TicketJamTimer;

    // The send in progress.
    private SendStep m_SendStep;
    private float m_SendTimer;
    private UInt16 m_SendTickets;
    private UInt16 m_SendTicketValue;
    private UInt16 m_SendPreviousCounter;
    private Boolean mb_SendError;

    public KaboomTicketFeeder(UInt16 i_FeederId)
    {
        m_FeederId = i_FeederId;
        m_Ready = false;
        ResetTickets();
        m_SendStep = SendStep.Idle;
    }

    #region State

    public bool IsBusy
    {
        get { return mb_IsGivingTicket; }
    }

    public bool IsError
    {
        get { return mb_FeederError; }
    }

    /// <summary>
    /// The empty state found by the last look at the board, without asking it again.
    /// </summary>
    public bool WasFoundEmpty
    {
        get { return mb_FeederEmpty; }
    }

    /// <summary>
    /// True while a send runs or at least one whole ticket is still queued.
    /// </summary>
    public bool IsGivingTickets(UInt16 i_TicketValue)
    {
        return mb_IsGivingTicket || ((UInt16)(m_ticketGive - m_ticketGiven) / i_TicketValue) != 0;
    }

    /// <summary>
    /// A feeder error reports as empty without asking the board. The count read is kept, so the
    /// tickets owed count every ticket fed so far.
    /// </summary>
    public bool IsTicketFeederEmpty()
    {
        if (mb_FeederError == true)
        {
            return true;
        }
        bool l_bEmpty = true;
        return IsTicketFeederEmpty(ref m_ticketCounter, ref l_bEmpty);
    }

    /// <summary>
    /// The pending empty notification, cleared by this call. Pending notifications hold back new
    /// sends until the board takes them.
    /// </summary>
    public bool TakeEmptyEvent()
    {
        bool lb_Event = mb_OnFeederEmptyEvent;
        mb_OnFeederEmptyEvent = false;
        return lb_Event;
    }

    /// <summary>
    /// The pending error notification, cleared by this call.
    /// </summary>
    public bool TakeErrorEvent()
    {
        bool lb_Event = mb_OnFeederErrorEvent;
        mb_OnFeederErrorEvent = false;
        return lb_Event;
    }

    #endregion

    #region Tickets

    public bool GiveTickets(UInt16 i_ticket, bool b_finalize, UInt16 i_TicketValue)
    {
        if (m_Ready == false)
        {
            return false;
        }
        mb_CalculateTicketOwed = true;
        m_ticketGive += i_ticket;
        // The last ticket of a game is made whole when a ticket is worth 2 units.
        if ((b_finalize == true) && (i_TicketValue == (UInt16)OperatorMenu.EOptionState.TICKET_2) && ((m_ticketGive & 1) != 0))
        {
            ++m_ticketGive;
        }
        // The amount stays queued when the feeder is empty or faulted; it is fed after recovery.
        if ((mb_FeederEmpty == true) || (mb_FeederError == true))
        {
            return false;
        }
        return true;
    }

    public void GetTicketsOwed(ref UInt16 i_ticket, UInt16 i_TicketValue)
    {
        bool b_FeederEmpty = false;
        // Recomputed only after a change and never during a send; otherwise the cached value.
        if ((mb_CalculateTicketOwed == true) && (mb_IsGivingTicket == false))
        {
            mb_CalculateTicketOwed = false;
            UInt16 ui16_TicketSent = 0;
            UInt16 ui16_totalTicketToFeed = 0;
            if (m_Ready == true)
            {
                KaboomAdrioFxPlusFourFeedersDll.AdrioTicketToFeedTy l_ToFeed = KaboomAdrioFxPlusFourFeedersDll.AdrioTicketToFeedTy_marshal.get_AdrioTicketToFeedTy();
                KaboomAdrioFxPlusFourFeedersDll.KABOOM_DLL_ERROR l_eReturnValue = KaboomAdrioFxPlusFourFeedersDll.GetTicketFeederCountToFeedAdrio5(m_FeederId, ref l_ToFeed);
                if (l_eReturnValue == KaboomAdrioFxPlusFourFeedersDll.KABOOM_DLL_ERROR.NO_ERROR)
                {
                    ui16_totalTicketToFeed = l_ToFeed.un16Cnt;
                    IsTicketFeederEmpty(ref ui16_TicketSent, ref b_FeederEmpty);
                }
            }
            m_ticketOwed = 0;
            if (ui16_totalTicketToFeed >= ui16_TicketSent)
            {
                m_ticketOwed = (UInt16)(ui16_totalTicketToFeed - ui16_TicketSent);
            }
            // Tickets counted as inside the feeder are not owed, but only when it holds the full
            // MAX_TICKET_INSIDE_FEEDER.
            if (m_ticketInsideFeeder == MAX_TICKET_INSIDE_FEEDER)
            {
                if (m_ticketOwed >= m_ticketInsideFeeder)
                {
                    m_ticketOwed -= m_ticketInsideFeeder;
                }
            }
            UInt16 ui16_giveLeft = (UInt16)(m_ticketGive - m_ticketGiven);
            ui16_giveLeft /= i_TicketValue;
            m_ticketOwed += ui16_giveLeft;
        }
        i_ticket = m_ticketOwed;
    }

    /// <summary>
    /// The rest of the current send (none once the counter is past the target) plus the whole
    /// tickets not yet sent.
    /// </summary>
    public void GetCurrentTicketsOwed(ref UInt16 i_ticket, UInt16 i_TicketValue)
    {
        i_ticket = (UInt16)(m_ticketEndPointer >= m_ticketCounter ? m_ticketEndPointer - m_ticketCounter : 0);
        UInt16 ui16_giveLeft = (UInt16)(m_ticketGive - m_ticketGiven);
        ui16_giveLeft /= i_TicketValue;
        i_ticket += ui16_giveLeft;
    }

    /// <summary>
    /// Clears the state flags and stops a send. A full reset also drops every queued ticket and
    /// zeroes the feeder's counter and target on the board; a failed board reset raises an error
    /// notification.
    /// </summary>
    public bool ResetTicketFeeder(bool ab_FullReset)
    {
        mb_FeederEmpty = false;
        mb_FeederError = false;
        mb_FeederWasEmpty = false;
        mb_CalculateTicketOwed = true;
        mb_IsGivingTicket = false;
        m_SendStep = SendStep.Idle;
        if (ab_FullReset == false)
        {
            return true;
        }
        ResetTickets();
        if (m_Ready == true)
        {
            KaboomAdrioFxPlusFourFeedersDll.AdrioRstTicketFeederCntTy l_Reset = new KaboomAdrioFxPlusFourFeedersDll.AdrioRstTicketFeederCntTy();
            l_Reset.un16AllFeeder = (UInt16)(KaboomAdrioFxPlusFourFeedersDll.AdrioRstTicketFeederCntTy_marshal.TckFeeder1Flag << (m_FeederId - 1));
            if (KaboomAdrioFxPlusFourFeedersDll.ResetTicketFeederAdrio5(l_Reset) == KaboomAdrioFxPlusFourFeedersDll.KABOOM_DLL_ERROR.NO_ERROR)
            {
                return true;
            }
            mb_OnFeederErrorEvent = true;
        }
        return false;
    }

    private void ResetTickets()
    {
        m_ticketGive = 0;
        m_ticketGiven = 0;
        m_ticketOwed = 0;
        m_ticketInsideFeeder = 0;
        // The reset board counts from 0 again, so do these copies: a send it dropped is not owed.
        m_ticketStartPointer = m_ticketEndPointer = m_ticketCounter = 0;
    }

    #endregion

    #region Feeding

    /// <summary>
    /// Steps the send in progress, or starts one when whole tickets are queued, the feeder is
    /// neither empty nor faulted and no notification is pending.
    /// </summary>
    public void Update(float i_DeltaTime, UInt16 i_TicketValue)
    {
        if (m_Ready == false)
        {
            return;
        }

        if (mb_IsGivingTicket == true)
        {
            m_TicketJamTimer += i_DeltaTime;
            StepSend(i_DeltaTime);
        }

        if ((mb_OnFeederErrorEvent == false) && (mb_OnFeederEmptyEvent == false))
        {
            if ((mb_IsGivingTicket == false) && (mb_FeederEmpty == false) && (mb_FeederError == false))
            {
                if (mb_FeederWasEmpty == true)
                {
                    // The tickets that were inside the feeder when it ran dry are given again.
                    mb_FeederWasEmpty = false;
                    m_ticketGive += (UInt16)((MAX_TICKET_INSIDE_FEEDER - m_ticketInsideFeeder) * i_TicketValue);
                }

                if (((UInt16)(m_ticketGive - m_ticketGiven) / i_TicketValue) != 0)
                {
                    StartSend(i_TicketValue);
                }
            }
        }
    }

    private void StartSend(UInt16 i_TicketValue)
    {
        mb_IsGivingTicket = true;
        m_TicketJamTimer = 0;
        mb_SendError = false;
        m_SendPreviousCounter = 0;
        m_SendTicketValue = i_TicketValue;

        // The board's current target is the start point of this send.
        KaboomAdrioFxPlusFourFeedersDll.AdrioTicketToFeedTy l_ToFeed = KaboomAdrioFxPlusFourFeedersDll.AdrioTicketToFeedTy_marshal.get_AdrioTicketToFeedTy();
        KaboomAdrioFxPlusFourFeedersDll.KABOOM_DLL_ERROR o_vError = KaboomAdrioFxPlusFourFeedersDll.GetTicketFeederCountToFeedAdrio5(m_FeederId, ref l_ToFeed);
        if (o_vError != KaboomAdrioFxPlusFourFeedersDll.KABOOM_DLL_ERROR.NO_ERROR)
        {
            mb_FeederError = true;
            mb_OnFeederErrorEvent = true;
            mb_IsGivingTicket = false;
            return;
        }

        m_ticketStartPointer = l_ToFeed.un16Cnt;
        m_SendTickets = (UInt16)((UInt16)(m_ticketGive - m_ticketGiven) / i_TicketValue);
        // A short pause before the new target is written.
        m_SendStep = SendStep.SetTarget;
        m_SendTimer = SET_TARGET_DELAY;
    }

    private void StepSend(float i_DeltaTime)
    {
        m_SendTimer -= i_DeltaTime;
        if (m_SendTimer > 0)
        {
            return;
        }

        if (m_SendStep == SendStep.SetTarget)
        {
            m_ticketEndPointer = (UInt16)(m_ticketStartPointer + m_SendTickets);
            KaboomAdrioFxPlusFourFeedersDll.AdrioTicketToFeedTy l_ToFeed = new KaboomAdrioFxPlusFourFeedersDll.AdrioTicketToFeedTy();
            l_ToFeed.un16FeederId = m_FeederId;
            l_ToFeed.un16Cnt = m_ticketEndPointer;
            if (KaboomAdrioFxPlusFourFeedersDll.SetTicketFeederCountToFeedAdrio5(l_ToFeed) == KaboomAdrioFxPlusFourFeedersDll.KABOOM_DLL_ERROR.NO_ERROR)
            {
                // Units count as given once the board has the target; GetTicketsOwed recovers the
                // unfed part from the board's counters.
                m_ticketGiven += (UInt16)(m_SendTickets * m_SendTicketValue);
                m_SendStep = SendStep.Poll;
                m_SendTimer = POLL_DELAY;
            }
            else
            {
                mb_FeederError = true;
                mb_OnFeederErrorEvent = true;
                EndSend();
            }
        }
        else if (m_SendStep == SendStep.Poll)
        {
            // The counter is polled about twice a second until the target is reached, the feeder
            // is empty, or it jams.
            m_SendTimer = POLL_DELAY;
            bool b_FeederEmpty = false;
            IsTicketFeederEmpty(ref m_ticketCounter, ref b_FeederEmpty);
            if (m_SendPreviousCounter != m_ticketCounter)
            {
                mb_SendError = false;
                m_TicketJamTimer = 0;
                m_SendPreviousCounter = m_ticketCounter;
            }
            else if ((mb_SendError == false) && (m_TicketJamTimer >= JAM_TIME))
            {
                mb_SendError = true;
            }

            if ((b_FeederEmpty == true) || (mb_SendError == true) || (m_ticketCounter >= m_ticketEndPointer))
            {
                FinishSend(b_FeederEmpty, mb_SendError);
            }
        }
    }

    private void FinishSend(bool i_FeederEmpty, bool i_FeederError)
    {
        // The tickets counted out are taken as held inside the feeder, at most
        // MAX_TICKET_INSIDE_FEEDER.
        m_ticketInsideFeeder += (UInt16)(m_ticketCounter - m_ticketStartPointer);
        if (m_ticketInsideFeeder > MAX_TICKET_INSIDE_FEEDER)
        {
            m_ticketInsideFeeder = MAX_TICKET_INSIDE_FEEDER;
        }

        if (i_FeederEmpty == true)
        {
            mb_FeederEmpty = true;
            mb_OnFeederEmptyEvent = true;
        }
        else if (i_FeederError == true)
        {
            // A partial reset keeps the tickets owed and clears the error flags, so they are set
            // after it.
            ResetTicketFeeder(false);
            mb_FeederError = true;
            mb_OnFeederErrorEvent = true;
        }
        EndSend();
    }

    private void EndSend()
    {
        m_SendStep = SendStep.Idle;
        mb_IsGivingTicket = false;
    }

    /// <summary>
    /// The feeder counts as empty unless the board answers and its empty bit for this feeder is
    /// clear. An empty result also sets mb_FeederWasEmpty, so the next idle Update gives again the
    /// tickets that were inside.
    /// </summary>
    private bool IsTicketFeederEmpty(ref UInt16 i_ticketCounter, ref bool b_Empty)
    {
        b_Empty = true;
        if (m_Ready == true)
        {
            KaboomAdrioFxPlusFourFeedersDll.AdrioFeededTicketTy l_Fed = KaboomAdrioFxPlusFourFeedersDll.AdrioFeededTicketTy_marshal.getAdrioFeededTicketTy();
            if (KaboomAdrioFxPlusFourFeedersDll.GetTicketFeederCountAdrio5(ref l_Fed) == KaboomAdrioFxPlusFourFeedersDll.KABOOM_DLL_ERROR.NO_ERROR)
            {
                KaboomAdrioFxPlusFourFeedersDll.AdrioFeededTicketTy_unmarshal l_Feeders = new KaboomAdrioFxPlusFourFeedersDll.AdrioFeededTicketTy_unmarshal(l_Fed);
                switch (m_FeederId)
                {
                    case 1:
                        i_ticketCounter = l_Feeders.un16Cnt1;
                        b_Empty = l_Feeders.EmptyFeeder1;
                        break;
                    case 2:
                        i_ticketCounter = l_Feeders.un16Cnt2;
                        b_Empty = l_Feeders.EmptyFeeder2;
                        break;
                    case 3:
                        i_ticketCounter = l_Feeders.un16Cnt3;
                        b_Empty = l_Feeders.EmptyFeeder3;
                        break;
                    case 4:
                        i_ticketCounter = l_Feeders.un16Cnt4;
                        b_Empty = l_Feeders.EmptyFeeder4;
                        break;
                }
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

    #endregion
}
