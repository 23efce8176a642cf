/*
 * Shows an arcade error popup whose texts depend on the error type passed to Setup. The popup
 * subscribes to coin events in Start and unsubscribes in OnDestroy. Setup stores the error type,
 * and OnCoinReceived reads it later to refresh the credit count. For OutOfTickets, a coroutine
 * waits for the ticket feeder and then appends the tickets still owed to each player. Once the
 * fade-out finishes, the popup removes itself through WindowManager.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ErrorPopup : DRAVATRO.BaseWindow {

    public Text m_Title;
    public Text m_ErrorType;
    public Text m_Message;
    public Text m_SeeAttendant;
    private RectTransform m_RectTransfom;
    /// <summary>
    /// Handle to the running WaitForFeeder coroutine. A repeated Setup stops it first, so the
    /// owed-ticket lines are not appended twice.
    /// </summary>
    private Coroutine m_WaitEnumerator;

    /// <summary>
    /// Holds the type from the latest Setup call. Until Setup runs, it holds the enum's default
    /// value of zero.
    /// </summary>
    ArcadeManager.ErrorType m_ArcadeError;

    private void Start()
    {
        ArcadeManager.Instance.RegisterCoinReceived(OnCoinReceived);
    }

    private void OnDestroy()
    {
        // Skips unregistering when no ArcadeManager instance exists.
        if (ArcadeManager.Exists())
            ArcadeManager.Instance.UnregisterCoinReceived(OnCoinReceived);
    }

    // called when the Window is completely faded
    public override void OnFadeOutComplete()
    {
        base.OnFadeOutComplete();
        DRAVATRO.WindowManager.Instance.RemoveWindow(DRAVATRO.WindowID.ID.ErrorPopup);
    }

    public void Setup(ArcadeManager.ErrorType i_ErrorType)
    {
        m_ArcadeError = i_ErrorType;

        switch (i_ErrorType)
        {
            case ArcadeManager.ErrorType.FeederError:
            case ArcadeManager.ErrorType.OutOfTickets:
                m_Title.text = LocalizationManager.Instance.GetString(LocID.id_OutOfTickets_Title);
                m_ErrorType.text = string.Empty;
                // FeederError and OutOfTickets share a title and differ only in their message.
                LocID id = (i_ErrorType == ArcadeManager.ErrorType.FeederError) ? LocID.id_OutOfTickets_Feeder : LocID.id_OutOfTickets;
                m_Message.text = LocalizationManager.Instance.GetString(id);

                // Only OutOfTickets waits for the feeder; FeederError shows its message alone.
                if (i_ErrorType == ArcadeManager.ErrorType.OutOfTickets)
                {
                    if (m_WaitEnumerator != null)
                        StopCoroutine(m_WaitEnumerator);
                    m_WaitEnumerator = StartCoroutine(WaitForFeeder());
                }

                break;
            case ArcadeManager.ErrorType.TooManyCredits:
                m_Title.text = LocalizationManager.Instance.GetString(LocID.id_TooManyCredits_Title);
                m_ErrorType.text = LocalizationManager.Instance.GetString(LocID.id_TooManyCredits_Info);
                // OnCoinReceived repeats this same formatting so the shown total follows incoming
                // coins.
                m_Message.text = string.Format(LocalizationManager.Instance.GetString(LocID.id_TooManyCredits_Credits), ArcadeManager.Instance.GetTotalCoinCount().ToString());
                break;
        }

        // Set for every error type, including types with no case above, which leave the previous
        // title and message as they were.
        m_SeeAttendant.text = LocalizationManager.Instance.GetString(LocID.id_TooManyCredits_See);
    }

    private void OnCoinReceived(ushort i_Coin1, ushort i_Coin2)
    {
        // Ignores the coin arguments and reads the total from ArcadeManager instead.
        if (m_ArcadeError == ArcadeManager.ErrorType.TooManyCredits)
        {
            m_Message.text = string.Format(LocalizationManager.Instance.GetString(LocID.id_TooManyCredits_Credits), ArcadeManager.Instance.GetTotalCoinCount().ToString());
        }
    }

    IEnumerator WaitForFeeder()
    {
        // Polls once per frame until the feeder is no longer busy.
        while (ArcadeManager.Instance.IsTicketFeederBusy())
            yield return null;

        ushort ticketsOwed1 = 0;
        ushort ticketsOwed2 = 0;
        ArcadeManager.Instance.GetTicketsOwed(ref ticketsOwed1, ref ticketsOwed2);

        // If player 1 is owed 3 tickets, this appends a blank line, the short player label, "1 3 "
        // and the tickets word. A count of 0 adds nothing.
        if (ticketsOwed1 > 0)
            m_Message.text += "\n\n" + LocalizationManager.Instance.GetString(LocID.id_OutOfTickets_Player_Short) + "1 " + ticketsOwed1.ToString() + " "
                               + LocalizationManager.Instance.GetString(LocID.id_Operator_Tickets);

        if (ticketsOwed2 > 0)
            m_Message.text +=  "\n\n" + LocalizationManager.Instance.GetString(LocID.id_OutOfTickets_Player_Short) + "2 " + ticketsOwed2.ToString() + " "
                               + LocalizationManager.Instance.GetString(LocID.id_Operator_Tickets);

        yield return null;
    }
}
