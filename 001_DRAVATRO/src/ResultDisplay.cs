using System.Collections.Generic;
using DRAVATRO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One view of the results screen (one or two players, win or lose). SetupDisplay settles and
/// records the game of each player who took part and shows it. Label arrays are indexed by the
/// order of the players who took part, so a one-player view only needs entry 0.
/// </summary>
public class ResultDisplay : MonoBehaviour
{
    private static readonly PlayerID[] PLAYERS = { PlayerID.One, PlayerID.Two };

    [Header("Result Display")]
    public Text[] m_ScoreLabels = new Text[0];
    /// <summary>
    /// Tickets won this game, all payouts included.
    /// </summary>
    public Text[] m_TicketLabels = new Text[0];
    /// <summary>
    /// Shown for a player who won the bonus.
    /// </summary>
    public GameObject[] m_JackpotObjects = new GameObject[0];
    /// <summary>
    /// The bonus tickets, under the jackpot object.
    /// </summary>
    public Text[] m_BonusLabels = new Text[0];

    /// <summary>
    /// Players who took part, in PlayerID order.
    /// </summary>
    protected List<PlayerID> m_Players = new List<PlayerID>();

    /// <summary>
    /// Runs once per game, after the view is activated and before the end-of-game tickets are
    /// paid: it works out each player's final score and tickets (ScoreInfos.m_EndGameTickets),
    /// adds the score to the history, checks the high scores, counts the games and bonuses in the
    /// operator statistics, then moves the bonus target for the next game; the results window
    /// saves all of it right after.
    /// </summary>
    public virtual void SetupDisplay()
    {
        m_Players.Clear();

        for (int i = 0; i < PLAYERS.Length; i++)
        {
            // The same test as the results window: a player with no player object did not play.
            if (Singleton<GameplayManager>.Instance.GetSpecificPlayer(i) != null)
            {
                m_Players.Add(PLAYERS[i]);
            }
        }

        for (int i = 0; i < m_Players.Count; i++)
        {
            Singleton<ScoreManager>.Instance.SetupFinalScore(m_Players[i]);

            ScoreManager.ScoreInfos l_Infos = Singleton<ScoreManager>.Instance.GetPlayerScoreInfos(m_Players[i]);
            Singleton<ScoreManager>.Instance.AddScore(l_Infos.UnScaledScore);
            Singleton<ScoreManager>.Instance.CheckForHighScore(m_Players[i]);

            Singleton<OperatorMenu>.Instance.AddGame();
            if (l_Infos.HasWonJackpot)
            {
                Singleton<OperatorMenu>.Instance.AddBonus();
            }

            SetLabel(m_ScoreLabels, i, l_Infos.DisplayedScaledScore.ToString());
            SetLabel(m_TicketLabels, i, l_Infos.m_TotalScore.ToString());

            if (i < m_JackpotObjects.Length && m_JackpotObjects[i] != null)
            {
                m_JackpotObjects[i].SetActive(l_Infos.HasWonJackpot);
            }
            SetLabel(m_BonusLabels, i, l_Infos.m_BonusScore.ToString());
        }

        if (m_Players.Count > 0)
        {
            Singleton<ScoreManager>.Instance.AjustJackpotValue();
        }
    }

    /// <summary>
    /// Called once when the results screen closes, after the save: the game is already recorded.
    /// </summary>
    public virtual void ProcessScore()
    {
    }

    private static void SetLabel(Text[] i_Labels, int i_Index, string i_Text)
    {
        if (i_Labels != null && i_Index < i_Labels.Length && i_Labels[i_Index] != null)
        {
            i_Labels[i_Index].text = i_Text;
        }
    }
}
