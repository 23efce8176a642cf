using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using DRAVATRO;
using DRAVATRO.Serialization;

/// <summary>
/// Singleton that owns both players' scores, the bonus (jackpot) target, the highscores and the
/// saved score history. Any TicketValue other than 1 is treated as the 2-for-1 payout path.
/// </summary>
public class ScoreManager : Singleton<ScoreManager>
{
    public delegate void ScoreChangedCallback();
    /// <summary>
    /// Static event: handlers stay registered across instances and must unsubscribe themselves.
    /// </summary>
    public static event ScoreChangedCallback OnScoreChanged;

    /// <summary>
    /// Counts games played while the bonus could be shown. IncreaseJackpot and DecreaseJackpot set
    /// it back to zero.
    /// </summary>
    [HideInInspector] public int m_GamesWithoutJackpot;

    private const int SCORE_SAMPLE_LENGTH = 1000;
    private const int INCREMENT_VALUE = 20;
    private const int DECREMENT_VALUE = 20;

    private int m_JackpotScore; // The score to beat to win the Jackpot
    public int JackpotScore
    {
        get
        {
            // The target is kept in raw score and scaled on each read. For example, 120 at 0.5
            // tickets per score gives 60; an odd result such as 61 becomes 62 when TicketValue is
            // 2.
            int currentJackpotScore = Mathf.FloorToInt((float)m_JackpotScore * Singleton<OperatorMenu>.Instance.TicketPerScore);

            if (Singleton<OperatorMenu>.Instance.TicketValue == (int)OperatorMenu.EOptionState.TICKET_2 && (currentJackpotScore % 2) != 0)
            {
                // If the score is odd and the ticket value is 2, we need a pair value, so add 1
                currentJackpotScore += 1;
            }

            return currentJackpotScore;
        }
    }

    public int UnscaledJackpotScore
    {
        get
        {
            if (Singleton<OperatorMenu>.Instance.TicketValue == (int)OperatorMenu.EOptionState.TICKET_2 && (m_JackpotScore % 2) != 0)
            {
                // If the score is odd and the ticket value is 2, we need a pair value, so add 1
                m_JackpotScore += 1;
            }

            return m_JackpotScore;
        }
    }

    /*SCORE STUFF*/
    private List<int> m_AllScores = new List<int>();

    public List<ScoreInfos> m_ScoreInfos = new List<ScoreInfos>();

    private float m_AllTimeHighscore;
    public int AllTimeHighscore
    {
        get
        {
            int currentAllTimeHighscore = Mathf.FloorToInt(m_AllTimeHighscore * Singleton<OperatorMenu>.Instance.TicketPerScore);

            if (Singleton<OperatorMenu>.Instance.TicketValue == (int)OperatorMenu.EOptionState.TICKET_2 && (currentAllTimeHighscore % 2) != 0)
            {
                // If the score is odd and the ticket value is 2, we need a pair value, so add 1
                currentAllTimeHighscore += 1;
            }

            return currentAllTimeHighscore;
        }
    }

    private float m_TodayHighscore;
    public int TodayHighscore
    {
        get
        {
            int currentTodayHighscore = Mathf.FloorToInt(m_TodayHighscore * Singleton<OperatorMenu>.Instance.TicketPerScore);

            if (Singleton<OperatorMenu>.Instance.TicketValue == (int)OperatorMenu.EOptionState.TICKET_2 && (currentTodayHighscore % 2) != 0)
            {
                // If the score is odd and the ticket value is 2, we need a pair value, so add 1
                currentTodayHighscore += 1;
            }

            return currentTodayHighscore;
        }
    }

    private string m_HugeStringToSave;

    /// <summary>
    /// Per-player state. m_Score is the real score. m_DisplayedScore only drives the HUD and can be
    /// advanced separately. m_DeltaCurrentScore accumulates scaled score for continuous payout.
    /// </summary>
    public class ScoreInfos
    {
        public PlayerID m_ID;
        private float m_DisplayedScore;
        private float m_Score;
        public float m_PreviousScore;
        public float m_DeltaCurrentScore; // Used to know how many tickets the players can win in continuous mode
        public bool m_HasBeatBoss;
        public int m_BonusScore;
        public int m_TotalScore;
        public int m_MVPScore;
        public int m_EndGameTickets;
        public int m_TotalScoreWithoutBonus;

        public int m_NbOfPerfectsTotal;
        public int m_NbOfPerfectsConsecutive;

        public ScoreInfos(PlayerID i_ID)
        {
            m_ID = i_ID;
            m_Score = 0;
            m_DisplayedScore = 0;
            m_BonusScore = 0;
            m_MVPScore = 0;
            m_EndGameTickets = 0;
            m_PreviousScore = 0;
            m_DeltaCurrentScore = 0;
            m_TotalScoreWithoutBonus = 0;
            m_TotalScore = 0;
            m_HasBeatBoss = false;
            m_NbOfPerfectsTotal = 0;
            m_NbOfPerfectsConsecutive = 0;
        }

        public int UnScaledScore
        {
            get
            {
                return Mathf.FloorToInt(m_Score);
            }
        }

        public float UnScaledFloatScore
        {
            get
            {
                return m_Score;
            }
        }

        public int RoundedScaledScore
        {
            get
            {
                int scaledScore = ScaledScore;

                // The score is rounded up to even whatever TicketValue is, so callers check
                // TicketValue themselves.
                if ((scaledScore % 2) == 1)
                {
                    // If the score is odd, we need a pair value, so add 1
                    scaledScore += 1;
                }

                return scaledScore;
            }
        }

        public int RoundedUnscaledScore
        {
            get
            {
                int roundedScore = UnScaledScore;

                if ((roundedScore % 2) == 1)
                {
                    // If the score is odd, we need a pair value, so add 1
                    roundedScore += 1;
                }

                return roundedScore;
            }
        }

        public int ScaledScore
        {
            get
            {
                return Mathf.FloorToInt(m_Score * Singleton<OperatorMenu>.Instance.TicketPerScore);
            }
        }

        public int DisplayedScaledScore
        {
            get
            {
                int newDisplayedScore = Mathf.FloorToInt(m_DisplayedScore * Singleton<OperatorMenu>.Instance.TicketPerScore);
                if (Singleton<OperatorMenu>.Instance.TicketValue == (int)OperatorMenu.EOptionState.TICKET_2 && (newDisplayedScore % 2) == 1)
                {
                    // We only pay 1 ticket for 2, so when we have an impair number, add 1 to her top
                    newDisplayedScore += 1;
                }
                return newDisplayedScore;
            }
        }

        public void AddToScore(float increment)
        {
            m_Score += increment;
        }

        public void AddToDisplayedScore(float increment)
        {
            // Only increase display score
            m_DisplayedScore += increment;
        }

        /// <summary>
        /// Rounds an odd whole score down rather than up, so a 2-for-1 final score is never paid
        /// up. For example, 13.4 becomes 12.4.
        /// </summary>
        public void AjustFinalScore()
        {
            if (Singleton<OperatorMenu>.Instance.TicketValue == (int)OperatorMenu.EOptionState.TICKET_2 && (Mathf.FloorToInt(m_Score) % 2) != 0)
                m_Score--;
        }

        public bool HasWonJackpot
        {
            get
            {
                return m_HasBeatBoss;
            }
        }

        public void Reset()
        {
            m_Score = 0.0f;
            m_DisplayedScore = 0.0f;
            m_DeltaCurrentScore = 0.0f;
            m_BonusScore = 0;
            m_MVPScore = 0;
            m_EndGameTickets = 0;
            m_TotalScoreWithoutBonus = 0;
            m_TotalScore = 0;
            m_HasBeatBoss = false;
            m_NbOfPerfectsTotal = 0;
            m_NbOfPerfectsConsecutive = 0;
        }
    }

    // called upon awake of the ScoreManager
    // allow to initialize the Players
    public override void Awake()
    {
        // Both players must exist. AjustJackpotValue reads PlayerID.One and Two without a null
        // check.
        PlayerAdded(PlayerID.One);
        PlayerAdded(PlayerID.Two);
    }

    // called internally
    private void Start()
    {
        Singleton<SaveGameManager>.Instance.Register(this.GetType().ToString(),
                new SaveGame.RegisteredGameData.Load(LoadGame),
                new SaveGame.RegisteredGameData.Save(SaveGame),
                new SaveGame.RegisteredGameData.Reset(ResetData));
    }

    // called internally when the game meanage quit
    public override void OnDestroy()
    {
        base.OnDestroy();
    }

    // call to know if a player won the jackpot
    public bool AnyJackpotWon
    {
        get
        {
            for (int i = 0; i < m_ScoreInfos.Count; i++)
            {
                if (m_ScoreInfos[i].HasWonJackpot)
                {
                    return true;
                }
            }
            return false;
        }
    }

    // call to get a score scaled wrt the ticket per score ratio of the game
    public int ScoreToDisplayConversion(int i_ScoreValue)
    {
        // Rounds to the nearest value, where the properties use floor. For example, 13 at 0.4
        // gives 5.2, which becomes 5, or 6 when TicketValue is 2.
        float scaledScore = i_ScoreValue * Singleton<OperatorMenu>.Instance.TicketPerScore;
        int roundScaledScore = Mathf.RoundToInt(scaledScore);

        if (Singleton<OperatorMenu>.Instance.TicketValue == (int)OperatorMenu.EOptionState.TICKET_2 && (roundScaledScore % 2) == 1)
        {
            // We only pay 1 ticket for 2, so when we have an impair number, add 1 to her top
            roundScaledScore += 1;
        }

        return roundScaledScore;
    }

    // call to get a score converted wrt the ticket per score ratio of the game
    public float ScoreToRealScoreConversion(int i_ScoreValue)
    {
        float scaledScore = i_ScoreValue * Singleton<OperatorMenu>.Instance.TicketPerScore;
        int roundScaledScore = Mathf.RoundToInt(scaledScore);

        // Scales the raw score by how much rounding moved the scaled value. For example, 13 at 0.4
        // gives 5.2, which rounds to 5, and 5 / 5.2 * 13 = 12.5. A scaled value of 0 was not
        // moved.
        float scoreConverted = scaledScore == 0f ? i_ScoreValue : (roundScaledScore / scaledScore) * i_ScoreValue;

        if (Singleton<OperatorMenu>.Instance.TicketValue == (int)OperatorMenu.EOptionState.TICKET_2 && Mathf.FloorToInt(scoreConverted) % 2 == 1)
        {
            // We only pay 1 ticket for 2, so when we have an impair number, add 1 to her top
            scoreConverted += 1;
        }

        return scoreConverted;
    }

    // call to add a player to the list of player to be managed
    public void PlayerAdded(PlayerID i_PlayerID)
    {
        m_ScoreInfos.Add(new ScoreInfos(i_PlayerID));
    }

    public void ResetData()
    {
        m_AllTimeHighscore = 0;
        m_TodayHighscore = 0;
        // 120 is the default raw bonus target, the same value InitJackpot falls back to.
        m_JackpotScore = OperatorMenu.DEFAULT_STARTING_JACKPOT_VALUE;
        m_AllScores.Clear();
        m_HugeStringToSave = string.Empty;
    }

    // save of the data that the score manager needs
    public void SaveGame(BinaryWriter ao_OutputStream)
    {
        // The four writes must stay in the same order and types as the reads in LoadGame.
        int someCheckValue = 0;
        DravatroSerializer<int>.Write(ao_OutputStream, someCheckValue);

        // Only save the last scores
        if (m_AllScores.Count > SCORE_SAMPLE_LENGTH)
        {
            m_AllScores.RemoveRange(0, m_AllScores.Count - SCORE_SAMPLE_LENGTH);
        }

        DravatroSerializer<List<int>, int>.Write(ao_OutputStream, m_AllScores);

        DravatroSerializer<string>.Write(ao_OutputStream, m_HugeStringToSave);
        // Today's highscore is not written, so it starts from zero every session.
        DravatroSerializer<float>.Write(ao_OutputStream, m_AllTimeHighscore);
    }

    // load of the data that the score manager needs
    public void LoadGame(BinaryReader ao_InputStream)
    {
        int someCheckValue = 0;
        DravatroSerializer<int>.Read(ao_InputStream, ref someCheckValue);

        if (m_AllScores == null)
        {
            m_AllScores = new List<int>();
        }
        DravatroSerializer<List<int>, int>.Read(ao_InputStream, ref m_AllScores);

        DravatroSerializer<string>.Read(ao_InputStream, ref m_HugeStringToSave);
        DravatroSerializer<float>.Read(ao_InputStream, ref m_AllTimeHighscore);
    }

    public void InitJackpot()
    {
        // The stored target is only raised here, never lowered. A missing or zero value falls back
        // to 120.
        if (m_JackpotScore <= 0)
        {
            m_JackpotScore = OperatorMenu.DEFAULT_STARTING_JACKPOT_VALUE;
        }

        int maxScore = 0;

        if (m_AllScores.Count > 0)
        {
            // Sort a copy to keep the list's order intact
            List<int> copiedList = new List<int>(m_AllScores);
            copiedList.Sort();
            copiedList.Reverse();

            int selectedIndex = FindSelectedScoreIndex(copiedList);
            maxScore = copiedList[selectedIndex];
        }

        if (maxScore > m_JackpotScore)
        {
            m_JackpotScore = maxScore;
        }
    }

    private void IncreaseJackpot(int i_UnscaledScore = -1)
    {
        // Any change to the target restarts the count of games without a bonus.
        m_GamesWithoutJackpot = 0;

        if (m_AllScores.Count > 0 && i_UnscaledScore == -1)
        {
            List<int> copiedList = new List<int>(m_AllScores);
            copiedList.Sort();
            copiedList.Reverse();

            int selectedIndex = FindSelectedScoreIndex(copiedList);
            i_UnscaledScore = copiedList[selectedIndex];
        }

        // A score that beats the target by at least 20 becomes the new target. Otherwise the
        // target moves up by 20. For example, with a target of 120, a score of 150 sets 150 and a
        // score of 130 sets 140.
        if (i_UnscaledScore >= m_JackpotScore + INCREMENT_VALUE)
        {
            m_JackpotScore = i_UnscaledScore;
        }
        else
        {
            m_JackpotScore += INCREMENT_VALUE;
        }
    }

    // internal call to decrease jackpot 
    private void DecreaseJackpot()
    {
        m_GamesWithoutJackpot = 0;

        m_JackpotScore -= DECREMENT_VALUE;
        // Clamped at the operator minimum. For example, a target of 110 with a minimum of 100
        // stops at 100, not 90.
        if (m_JackpotScore < Singleton<OperatorMenu>.Instance.JackpotMinimum)
        {
            m_JackpotScore = Singleton<OperatorMenu>.Instance.JackpotMinimum;
        }
    }

    // return the index of the 'nth' higher score calculated with the given Average_Game_BEFORE_SHOWING_BONUS
    private int FindSelectedScoreIndex(List<int> list)
    {
        int index = 0;

        if (DRAVATRO.Singleton<OperatorMenu>.Instance.BonusGameAverage > 0)
        {
            index = list.Count / DRAVATRO.Singleton<OperatorMenu>.Instance.BonusGameAverage;
        }
        else
        {
            index = list.Count / 100;
        }

        // An average of 1 would point past the lowest score.
        return Mathf.Min(index, list.Count - 1);
    }

    // call to on game start
    public void StartNewGame(PlayerID i_ID)
    {
        ResetScores(i_ID);
        UpdateScore();
    }

    /// <summary>
    /// Counts the whole tickets crossed between two fractional totals, so fractions carry over to
    /// the next call. For example, 2.7 to 3.4 pays 1.
    /// </summary>
    private int GetDeltaTicket(float i_Previous, float i_Current)
    {
        int floorPrevious = Mathf.FloorToInt(i_Previous);
        int floorCurrent = Mathf.FloorToInt(i_Current);

        return floorCurrent - floorPrevious;
    }

    // call to add score to a player
    // internal wiring for ticket calculation
    public void AddToScore(PlayerID i_Player, float i_Increment, bool i_UpdateDisplayedScore = true, bool i_GiveTickets = true)
    {
        ScoreInfos scoreInfos = GetPlayerScoreInfos(i_Player);
        int displayScaledScore = 0;
        int deltaTickets = 0;

        // Tickets are paid during play only in continuous feed, in redemption mode, outside
        // free-game mode and outside attract mode.
        bool giveTickets = i_GiveTickets && AttractModeWindow.IsVisible == false && Singleton<OperatorMenu>.Instance.IsContinuousFeed &&
                           Singleton<OperatorMenu>.Instance.IsInRedemptionMode &&
                           Singleton<OperatorMenu>.Instance.IsFreeGameMode == false;

        if (Singleton<OperatorMenu>.Instance.TicketValue == (int)OperatorMenu.EOptionState.TICKET_1)
        {
            if (Singleton<OperatorMenu>.Instance.FixedTickets == 0)
            {
                float scaledIncrement = i_Increment * Singleton<OperatorMenu>.Instance.TicketPerScore;

                // The fractional running total lives in m_DeltaCurrentScore, separate from
                // m_Score, so that fractions of a ticket are never lost between increments.
                scoreInfos.m_PreviousScore = scoreInfos.m_DeltaCurrentScore;
                scoreInfos.m_DeltaCurrentScore += scaledIncrement;

                deltaTickets = GetDeltaTicket(scoreInfos.m_PreviousScore, scoreInfos.m_DeltaCurrentScore);

                if (giveTickets && deltaTickets > 0)
                {
                    ArcadeManager.Instance.GiveTickets(i_Player, (ushort)deltaTickets, false);
                }
            }
        }
        else
        {
            // For 2-for-1 payout, the rounded value is recorded before the score is added, so the
            // difference can be paid after it.
            displayScaledScore = scoreInfos.RoundedScaledScore;
        }

        // The score must change before the rounded value is read again below. Moving this line
        // would pay nothing.
        scoreInfos.AddToScore(i_Increment);
        if (i_UpdateDisplayedScore)
        {
            AddToDisplayedScore(i_Player, i_Increment);
        }

        UpdateScore();

        if (Singleton<OperatorMenu>.Instance.FixedTickets == 0 && Singleton<OperatorMenu>.Instance.TicketValue == (int)OperatorMenu.EOptionState.TICKET_2)
        {
            // Check if the player earned 1 more ticket after being rounded
            // by checking for nb ticket <= 1 at the end of the game!
            if (giveTickets && displayScaledScore != scoreInfos.RoundedScaledScore)
            {
                // For example, a scaled score of 5 rounds to 6; adding enough to reach 7 rounds to
                // 8, which pays 2.
                deltaTickets = scoreInfos.RoundedScaledScore - displayScaledScore;

                if (deltaTickets > 0)
                {
                    ArcadeManager.Instance.GiveTickets(i_Player, (ushort)deltaTickets, false);
                }
            }
        }
    }

    // call to make the score progress on the display
    public void AddToDisplayedScore(PlayerID i_Player, float i_Increment)
    {
        ScoreInfos scoreInfos = GetPlayerScoreInfos(i_Player);
        scoreInfos.AddToDisplayedScore(i_Increment);
    }

    // internal call to update HUD
    private void UpdateScore()
    {
        if (OnScoreChanged != null)
        {
            OnScoreChanged();
        }
    }

    // internal call to reset a player score to zero
    public void ResetScores(PlayerID i_ID)
    {
        ScoreInfos scoreInfos = GetPlayerScoreInfos(i_ID);
        scoreInfos.Reset();
    }

    // call to get the ScorInfos instance corresponding to the given PlayerID
    public ScoreInfos GetPlayerScoreInfos(PlayerID i_ID)
    {
        for (int i = 0; i < m_ScoreInfos.Count; i++)
        {
            if (m_ScoreInfos[i].m_ID == i_ID)
            {
                return m_ScoreInfos[i];
            }
        }
        // Returns null for a player that is not in the list. Callers other than AddAccuracy do not
        // check for it.
        return null;
    }

    // call to get the total amount of tickets for the given player
    public int GetPlayerTotalTicket(PlayerID i_ID)
    {
        for (int i = 0; i < m_ScoreInfos.Count; i++)
        {
            if (m_ScoreInfos[i].m_ID == i_ID)
            {
                return m_ScoreInfos[i].m_EndGameTickets;
            }
        }
        return 0;
    }

    // internal function that calculates and sets the bonus score and total tickets of a player
    public void ProcessGameScore(ScoreInfos i_Info)
    {
        int jackpotPayout = Singleton<OperatorMenu>.Instance.JackpotPayout;
        int minimumPayout = Singleton<OperatorMenu>.Instance.MinimumPayout;

        int totalTicketsEarned = 0;

        int totalCurrentPlayerScore = Singleton<OperatorMenu>.Instance.TicketValue == (int)OperatorMenu.EOptionState.TICKET_2 ? i_Info.RoundedScaledScore : i_Info.ScaledScore;

        i_Info.m_TotalScoreWithoutBonus = totalCurrentPlayerScore;
        i_Info.m_TotalScore = totalCurrentPlayerScore;

        if (Singleton<OperatorMenu>.Instance.IsContinuousFeed == false)
        {
            totalTicketsEarned = totalCurrentPlayerScore;
        }

        if (Singleton<OperatorMenu>.Instance.IsFreeGameMode == false && Singleton<OperatorMenu>.Instance.RedemptionWithoutFixedTickets)
        {
            if (totalCurrentPlayerScore < minimumPayout)
            {
                // With 2-for-1 payout, an odd minimum is raised to even. For example, 9 becomes
                // 10.
                if (CheckForOddTickets(minimumPayout))
                {
                    ++minimumPayout;
                }
                // Pays the difference up to the minimum. For example, a score of 7 against a
                // minimum of 10 adds 3.
                totalTicketsEarned += minimumPayout - totalCurrentPlayerScore;
                i_Info.m_TotalScoreWithoutBonus += (minimumPayout - totalCurrentPlayerScore);
                i_Info.m_TotalScore = minimumPayout;
            }
        }
        else if (Singleton<OperatorMenu>.Instance.FixedTickets > 0)
        {
            // A fixed payout replaces the score entirely, whatever the player scored.
            minimumPayout = Singleton<OperatorMenu>.Instance.FixedTickets;
            if (CheckForOddTickets(minimumPayout))
            {
                ++minimumPayout;
            }
            totalTicketsEarned = minimumPayout;
            i_Info.m_TotalScoreWithoutBonus = minimumPayout;
            i_Info.m_TotalScore = minimumPayout;
        }

        // check jackpot for this game
        if (Singleton<OperatorMenu>.Instance.CanShowBonus)
        {
            // Incremented through the singleton, not through this instance. It is also incremented
            // for a player who did not win.
            DRAVATRO.Singleton<ScoreManager>.Instance.m_GamesWithoutJackpot++;

            if (i_Info.HasWonJackpot)
            {
                if (CheckForOddTickets(jackpotPayout))
                {
                    jackpotPayout++;
                }

                if (Singleton<OperatorMenu>.Instance.IsContinuousFeed)
                {
                    // The bonus replaces, and does not add to, any minimum payout worked out
                    // above. In continuous feed the score already paid is subtracted.
                    totalTicketsEarned = jackpotPayout - totalCurrentPlayerScore;
                }
                else
                {
                    totalTicketsEarned = jackpotPayout;
                }
                i_Info.m_BonusScore = jackpotPayout;
                i_Info.m_TotalScore = jackpotPayout;
            }
        }

        i_Info.m_EndGameTickets = totalTicketsEarned;
    }

    // call to calculate the final jackpot amount
    // this should be called after the end of the game for inter player calculation
    public void AjustJackpotValue()
    {
        int rndUnscaledScore1 =  Singleton<OperatorMenu>.Instance.TicketValue == (int)OperatorMenu.EOptionState.TICKET_2 ? GetPlayerScoreInfos(PlayerID.One).RoundedUnscaledScore : GetPlayerScoreInfos(PlayerID.One).UnScaledScore;
        int rndUnscaledScore2 = Singleton<OperatorMenu>.Instance.TicketValue == (int)OperatorMenu.EOptionState.TICKET_2 ?  GetPlayerScoreInfos(PlayerID.Two).RoundedUnscaledScore : GetPlayerScoreInfos(PlayerID.Two).UnScaledScore;

        int unScaledScore = rndUnscaledScore1 > rndUnscaledScore2 ? rndUnscaledScore1 : rndUnscaledScore2;

        // A win raises the target. A long run of games without a win lowers it. Otherwise the
        // target stays as it is.
        if (unScaledScore >= m_JackpotScore)
        {
            IncreaseJackpot(unScaledScore);
        }
        else if (DRAVATRO.Singleton<ScoreManager>.Instance.m_GamesWithoutJackpot >= DRAVATRO.Singleton<OperatorMenu>.Instance.AverageGamesToWinBonus)
        {
            DecreaseJackpot();
        }
    }

    private bool CheckForOddTickets(int i_ScoreValue)
    {
        if (DRAVATRO.Singleton<OperatorMenu>.Instance.TicketValue == (int)OperatorMenu.EOptionState.TICKET_2 && (i_ScoreValue % 2) != 0)
        {
            return true;
        }
        return false;
    }

    public void SetupFinalScore(PlayerID i_ID)
    {
        for (int i = 0; i < m_ScoreInfos.Count; i++)
        {
            if (m_ScoreInfos[i].m_ID == i_ID)
                ProcessGameScore(m_ScoreInfos[i]);
        }
    }

    public void AjustFinalScore(PlayerID i_ID)
    {
        for (int i = 0; i < m_ScoreInfos.Count; i++)
        {
            if (m_ScoreInfos[i].m_ID == i_ID)
                m_ScoreInfos[i].AjustFinalScore();
        }
    }

    public void AjustFinalScore()
    {
        for (int i = 0; i < m_ScoreInfos.Count; i++)
            m_ScoreInfos[i].AjustFinalScore();
    }

	public bool CheckForHighScore(PlayerID i_PlayerID)
    {
		ScoreInfos scoreInfos = GetPlayerScoreInfos(i_PlayerID);
		return SetHighscore(scoreInfos.UnScaledFloatScore, i_PlayerID);
	}

    // return the winning player if he got the high score, else return the platyercount
    public PlayerID IsThereANewHighScore()
    {
        ScoreInfos highScoreInfo = null;

        ScoreInfos scoreInfo = null;
        // Check if one of the players beat a highscore
        for (int i = 0; i < ScoreManager.Instance.m_ScoreInfos.Count; ++i)
        {
            // Raw scores against the raw highscores, as SetHighscore stores them.
            if (ScoreManager.Instance.m_ScoreInfos[i].UnScaledScore > m_AllTimeHighscore || 
                ScoreManager.Instance.m_ScoreInfos[i].UnScaledScore > m_TodayHighscore)
            {
                scoreInfo = ScoreManager.Instance.m_ScoreInfos[i];
                if (highScoreInfo == null || scoreInfo.UnScaledScore > highScoreInfo.UnScaledScore)
                {
                    highScoreInfo = scoreInfo;
                }
            }
        }

        if (highScoreInfo != null)
        {
            ScoreManager.Instance.SetHighscore(highScoreInfo.UnScaledFloatScore);
            return highScoreInfo.m_ID;
        }

        // PlayerID.Count means no player set a new highscore.
        return PlayerID.Count;
    }

    public void ResetScoreInfos()
    {
        m_ScoreInfos.Clear();
    }

    // internal function used to send each score so they can be serialized
    public void AddScore(int score)
    {
        m_AllScores.Add(score);
    }

    // return true if there's a new highscore - will write it
	public bool SetHighscore(float score, PlayerID i_PlayerID = PlayerID.Count) {
		bool hasAllTimeHighscore = false;

		if (score > m_AllTimeHighscore) {
			m_AllTimeHighscore = score;
			hasAllTimeHighscore = true;
		}
		
		if (score > m_TodayHighscore) {
			m_TodayHighscore = score;
			hasAllTimeHighscore = true;
		}

        return hasAllTimeHighscore;
    }

    public void AddAccuracy(string i_Accuracy, PlayerID i_PlayerID)
    {
        ScoreInfos info = GetPlayerScoreInfos(i_PlayerID);

        if (info != null)
        {
            // Any accuracy other than perfect breaks the consecutive streak. The total is never
            // reduced.
            if (i_Accuracy == AccuracyCalculator.GetPerfectAccuracyRatio().m_Name)
            {
                ++info.m_NbOfPerfectsTotal;
                ++info.m_NbOfPerfectsConsecutive;
            }
            else
            {
                info.m_NbOfPerfectsConsecutive = 0;
            } 
        }
    }

    /// <summary>
    /// These getters all return 0 when there are no players.
    /// </summary>
    public int GetHighestObstacles()
    {
        int highest = 0;

        for (int i = 0; i < m_ScoreInfos.Count; ++i)
        {
            if (m_ScoreInfos[i].UnScaledScore > highest)
            {
                highest = m_ScoreInfos[i].UnScaledScore;
            }
        }

        return highest;
    }

    public int GetHighestPerfectsTotal()
    {
        int highest = 0;

        for (int i = 0; i < m_ScoreInfos.Count; ++i)
        {
            if (m_ScoreInfos[i].m_NbOfPerfectsTotal > highest)
            {
                highest = m_ScoreInfos[i].m_NbOfPerfectsTotal;
            }
        }

        return highest;
    }

    public int GetHighestPerfectsConsecutive()
    {
        int highest = 0;

        for (int i = 0; i < m_ScoreInfos.Count; ++i)
        {
            if (m_ScoreInfos[i].m_NbOfPerfectsConsecutive > highest)
            {
                highest = m_ScoreInfos[i].m_NbOfPerfectsConsecutive;
            }
        }

        return highest;
    }

    public int GetTotalObstacles()
    {
        int total = 0;

        for (int i = 0; i < m_ScoreInfos.Count; ++i)
        {
            total += m_ScoreInfos[i].UnScaledScore;
        }

        return total;
    }

    public int GetTotalPerfectsTotal()
    {
        int total = 0;

        for (int i = 0; i < m_ScoreInfos.Count; ++i)
        {
            total += m_ScoreInfos[i].m_NbOfPerfectsTotal;
        }

        return total;
    }

    public int GetTotalPerfectsConsecutive()
    {
        int total = 0;

        for (int i = 0; i < m_ScoreInfos.Count; ++i)
        {
            total += m_ScoreInfos[i].m_NbOfPerfectsConsecutive;
        }

        return total;
    }
}
