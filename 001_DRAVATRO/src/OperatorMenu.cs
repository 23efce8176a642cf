/*
 * Holds a game's operator settings and play counters in one singleton, stored in a nested
 * save-info object that SaveGameManager loads, saves or resets through the delegates registered in
 * Start. The outer properties wrap that object's fields, and most getters return a fallback when
 * it is absent. The operator key opens or resumes the operator popup, but only in attract mode and
 * only when no feeder error is pending. Coin events raise a flag once the two coin counters reach
 * 40 in total. A config request asked for before the data is loaded waits until InitAllValue runs,
 * and repeat requests are held back by a delay that a server reply can change.
 */
using System;
using System.IO;
using System.Collections.Generic;
using BestHTTP.JSON;
using DRAVATRO;
using DRAVATRO.Serialization;
using UnityEngine;

#region 

public class OperatorMenu : Singleton<OperatorMenu> 
{
	#region CONSTANTS

    /// <summary>
    /// Each pair of 0/1 constants below is a value for one of the int setting fields of
    /// OperatorMenuSaveInfo, which store these numbers rather than bools or enums.
    /// </summary>
    public const int PAYMENT_TYPE_CREDITS = 0x0000;
    public const int PAYMENT_TYPE_SWIPE_CARD = 0x0001;
    public const int REDEMPTION_MODE_FALSE = 0x0000;
    public const int REDEMPTION_MODE_TRUE = 0x0001;
    public const int OFF = 0x0000;
    public const int ON = 0x0001;
    public const int SHARING_INACTIVE = 0x0000;
    public const int SHARING_ACTIVE = 0x0001;
    public const int REDEMPTION_UNIT_TICKETS = 0x0000;
    public const int REDEMPTION_UNIT_COUPONS = 0x0001;
    public const int FEED_TICKETS_END_GAME = 0x0000;
    public const int FEED_TICKETS_CONTINUOUS = 0x0001;
    public const int DEFAULT_AVERAGEGAME = 0x00FA;
    public const int DEFAULT_BLOCBEFOREGOLD = 0x0009;
    public const float DEFAULT_TICKETPERSCORE = 1.0f;
    public const int DEFAULT_JACKPOT = 0x03E8;
    public const int DEFAULT_JACKPOT_MINIMUM = 0x0050;
    public const int DEFAULT_STARTING_JACKPOT_VALUE = 0x0078;
    public enum EOptionState { TICKET_1 = 1, TICKET_2 = 2 } // units per ticket, the values of m_TicketValue
	#endregion
	#region VARIABLES

    /// <summary>
    /// Set by the parameterless ToggleOperatorMenu when it adds the operator popup. It is cleared
    /// only when that method finds the popup and resumes it.
    /// </summary>
    public bool m_IsOperatorActive;
    public OperatorMenuSaveInfo m_SaveInfo;
    public bool m_IsFixedValueMode;
    /// <summary>
    /// Unity does not serialize this field, so it never keeps a value set in the inspector or
    /// carried over from a scene.
    /// </summary>
    [NonSerialized]
    public bool m_OnTitleScreen;
    /// <summary>
    /// Taken from the "gdv" entry of a successful config reply and put into the next request as
    /// "version". It is not written by SaveGame, so it goes back to 0 on each run.
    /// </summary>
    int m_GlobalDataVersion;
    /// <summary>
    /// Stays false from Awake until InitAllValue runs after LoadGame or ResetData. CheckCMS uses it
    /// to decide whether to send now or defer.
    /// </summary>
    bool m_GameLoaded;
    /// <summary>
    /// Records a config check that was asked for before the data was loaded, so that InitAllValue
    /// can act on it later.
    /// </summary>
    bool m_CheckCMS;
    /// <summary>
    /// Saved and loaded right after the save-info block. This class sets it only in Awake and
    /// LoadGame.
    /// </summary>
    int m_HardMode;
    /// <summary>
    /// Latched to true by CheckCoins and reset only by ClearCredits.
    /// </summary>
    bool m_TooManyCredits;

    /// <summary>
    /// Starting at DateTime.MinValue makes the elapsed time huge, so the first SendConfigRequest
    /// always passes the throttle.
    /// </summary>
    DateTime m_LastCMSCall = DateTime.MinValue;
    private int m_SecondsBetweenCalls = 300; //This value is set from the config's minimum_fetch_delay
    /// <summary>
    /// The character pool for RandomString; each character is picked with equal chance.
    /// </summary>
    private string characters = "0123456789abcdefghijklmnopqrstuvwxABCDEFGHIJKLMNOPQRSTUVWXYZ";
	#endregion

    #region EVENTS
    public delegate void OnOperatorPopupResume();
    public delegate void OnOperatorPopupStart();
    public delegate void OnStatsReset();
    public delegate void OnClearCredits();

    public event OnOperatorPopupResume m_OnOperatorPopupResume;
    public event OnOperatorPopupStart m_OnOperatorPopupStart;
    public event OnStatsReset m_OnStatsReset;
    public event OnClearCredits m_OnClearCredits;
    #endregion

    #region FUNCTIONS
    // The following class is used for binary reading/writing of the operator menu save game info.
    public class OperatorMenuSaveInfo : IDravatroSerializable
    {
        /// <summary>
        /// Settings fields. After construction they hold 0, except m_TicketPerScore, so ResetData
        /// has to run before the object holds usable defaults.
        /// </summary>
        public int m_CreditsPerGame;
        public int m_GameAudioVolume;
        public int m_AttractAudioVolume;
        public int m_TicketValue;
        public int m_PaymentType;
        public int m_RedemptionMode;
        public int m_RedemptionUnit;
        public int m_TicketFeedTime;
        public int m_MinimumPayout;
        public int m_JackpotPayout;
        public int m_JackpotMinimum;
        public int m_StartingJackpotValue;
        public int m_CanShareCredits;
        public int m_BonusGamesAverage;
        public float m_TicketPerScore = DEFAULT_TICKETPERSCORE;
        public int m_BossValue;
        public int m_Difficulty;
        public int m_ActivateBonus;
        public int m_NewJersey;
        public int m_FixedTickets;
        public int m_Language;
        public int m_ContinueCost;
        public int m_ContinueAmount;

        public int m_WorldSelection;
        public int m_WorldTimer;

        public int m_CharacterSelection;
        public int m_CharacterTimer;

        public int m_StartGameFailSafeTimer;

        /// <summary>
        /// These counters back the LifeTime* properties. They only grow through the Add methods,
        /// and ResetStats does not touch them.
        /// </summary>
        public int m_LT_Games;
        public int m_LT_Credits;
        public int m_LT_Tickets;
        public int m_LT_Continues;
        public int m_LT_Bonus;

        /// <summary>
        /// These counters back the LastReset* properties. ResetStats sets them back to zero and
        /// stamps the Day, Month and Year fields with today's date.
        /// </summary>
        public int m_LR_Games;
        public int m_LR_Credits;
        public int m_LR_Tickets;
        public int m_LR_Continues;
        public int m_LR_Bonus;
        public int m_LR_Day;
        public int m_LR_Month;
        public int m_LR_Year;

        /// <summary>
        /// Written and read as part of the binary stream. The outer ResetData fills it with 8500
        /// random characters.
        /// </summary>
        public string m_HugeStringToSave;

        /// <summary>
        /// Per-level maps that ResetData fills with keys 0 to 14. ReadBinary and WriteBinary do not
        /// include them, so they are not part of the save stream.
        /// </summary>
        public Dictionary<int, int> m_TotalTicketsPerLevel;
        public Dictionary<int, int> m_FailCounterPerLevel;
        public Dictionary<int, int> m_NbOfGamesPlayedPerLevel;
        public Dictionary<int, int> m_WinCounterPerLevel;

        /// <summary>
        /// Creates empty dictionaries so that code reading them before ResetData never meets null.
        /// </summary>
        public OperatorMenuSaveInfo()
        {
            m_TotalTicketsPerLevel = new Dictionary<int, int>();
            m_FailCounterPerLevel = new Dictionary<int, int>();
            m_NbOfGamesPlayedPerLevel = new Dictionary<int, int>();
            m_WinCounterPerLevel = new Dictionary<int, int>();
        }

        /// <summary>
        /// Restores every setting and counter to its default. The dictionaries are replaced with
        /// fresh instances and then filled, so any per-level counts are lost.
        /// </summary>
        public void ResetData()
        {
            m_CreditsPerGame = 4;
            m_GameAudioVolume = 20;
            m_AttractAudioVolume = 20;
            m_TicketValue = (int)EOptionState.TICKET_1;
            m_PaymentType = PAYMENT_TYPE_CREDITS;
            m_RedemptionMode = REDEMPTION_MODE_TRUE;
            m_RedemptionUnit = REDEMPTION_UNIT_TICKETS;
            m_TicketFeedTime = FEED_TICKETS_CONTINUOUS;
            m_MinimumPayout = 0x0000;
            m_JackpotPayout = DEFAULT_JACKPOT;
            m_JackpotMinimum = DEFAULT_JACKPOT_MINIMUM;
            m_StartingJackpotValue = DEFAULT_STARTING_JACKPOT_VALUE;
            m_CanShareCredits = SHARING_INACTIVE;
            m_BonusGamesAverage = 200;
            m_TicketPerScore = DEFAULT_TICKETPERSCORE;
            m_BossValue = 10;
            m_Difficulty = 0x0000;
            m_ActivateBonus = ON;
            m_NewJersey = OFF;
            m_FixedTickets = 0x0000;
            m_Language = 0x0000;
            m_ContinueCost = 4;
            m_ContinueAmount = 2;
			m_WorldSelection = ON;
            m_WorldTimer = 15;
            m_CharacterSelection = ON;
            m_CharacterTimer = 15;

            m_StartGameFailSafeTimer = 15;

			m_LT_Games = 0x0000;
            m_LT_Credits = 0x0000;
            m_LT_Tickets = 0x0000; 
            m_LR_Games = 0x0000;
            m_LR_Credits = 0x0000;
            m_LR_Tickets = 0x0000;
            // A reset on this path also counts as a stats reset, so the last-reset date becomes
            // the current local date.
            m_LR_Day = System.DateTime.Now.Day;
            m_LR_Month = System.DateTime.Now.Month;
            m_LR_Year = System.DateTime.Now.Year;
            m_LT_Continues = 0x0000;
            m_LR_Continues = 0x0000;
            m_LT_Bonus = 0x0000;
            m_LR_Bonus = 0x0000;

            m_TotalTicketsPerLevel = new Dictionary<int, int>();
            m_FailCounterPerLevel = new Dictionary<int, int>();
            m_NbOfGamesPlayedPerLevel = new Dictionary<int, int>();
            m_WinCounterPerLevel = new Dictionary<int, int>();

            // Must run after the dictionaries are recreated above; otherwise they would stay empty
            // instead of holding keys 0 to 14.
            CheckDictionaries();
        }

        private void CheckDictionaries()
        {
            FillDictionaries(m_FailCounterPerLevel, 0);
            FillDictionaries(m_NbOfGamesPlayedPerLevel, 0);
            FillDictionaries(m_TotalTicketsPerLevel, 0);
            FillDictionaries(m_WinCounterPerLevel, 0);
        }

        /// <summary>
        /// Adds keys 0 to 14 with i_Values only where a key is missing. Existing entries keep their
        /// counts, so calling it twice changes nothing.
        /// </summary>
        private void FillDictionaries(Dictionary<int, int> i_Dict, int i_Values = 0)
        {
            for (var i = 0;i < 15; ++i)
            {
                if (!i_Dict.ContainsKey(i) == true)
                    i_Dict.Add(i, i_Values);
            }
		}

        public bool IsCreditsPaymentType()
        {
            return this.m_PaymentType == PAYMENT_TYPE_CREDITS;
        }
        /// <summary>
        /// Adds the same amount to both the lifetime and the last-reset totals, so the two stay in
        /// step until ResetStats clears the last-reset side. A negative amount lowers both totals.
        /// </summary>
        public void AddTickets(int nbTickets)
        {
            this.m_LT_Tickets += nbTickets;
            this.m_LR_Tickets += nbTickets;
        }

        /// <summary>
        /// Passing true reads the lifetime counter and false reads the counter since the last
        /// reset. The other getters below follow the same pattern.
        /// </summary>
        public int GetTickets(bool LT)
        {
            if (LT == true)
                return this.m_LT_Tickets;
            return this.m_LR_Tickets;
        }

        /// <summary>
        /// Returns 0 when no games are counted, which avoids a division by zero. Otherwise it
        /// rounds the ratio; for example, 23 tickets over 10 games gives 2.3, which rounds to 2.
        /// </summary>
        public int GetAvgTicketPerGame(bool LT)
        {
            if (GetGames(LT) <= 0)
                return 0;
			return (int)Mathf.Round((float)GetTickets(LT) / GetGames(LT));
        }

        public void AddBonus()
        {
            this.m_LT_Bonus++;
            this.m_LR_Bonus++;
        }

        public void AddGame()
        {
            this.m_LT_Games++;
            this.m_LR_Games++;
		}

        public int GetGames(bool LT)
        {
            if (LT == true)
                return this.m_LT_Games;
            return this.m_LR_Games;
        }

        public void AddContinues()
        {
            this.m_LT_Continues++;
            this.m_LR_Continues++;
        }

        public int GetContinues(bool LT)
        {
            if (LT == true)
                return this.m_LT_Continues;
            return this.m_LR_Continues;
        }

        /// <summary>
        /// Besides counting the coins, calls the singleton's ToggleOperatorMenu(false). In attract
        /// mode that resumes an open operator popup, so inserting credits closes the menu.
        /// </summary>
        public void AddCredits(int coins)
        {
            this.m_LT_Credits += coins;
            this.m_LR_Credits += coins;
            Instance.ToggleOperatorMenu(false);
		}

        public int GetCredits(bool LT)
        {
            if (LT == true)
                return this.m_LT_Credits;
            return this.m_LR_Credits;
        }

        /// <summary>
        /// Clears ScoreManager's data first and then only the last-reset counters. Lifetime totals
        /// and all settings stay as they are.
        /// </summary>
        public void ResetStats()
        {
            Singleton<ScoreManager>.Instance.ResetData();

            this.m_LR_Games = 0x0000;
            this.m_LR_Credits = 0x0000;
            this.m_LR_Tickets = 0x0000;
            this.m_LR_Day = DateTime.Now.Day;
            this.m_LR_Month = DateTime.Now.Month;
            this.m_LR_Year = DateTime.Now.Year;
            this.m_LR_Continues = 0x0000;
            this.m_LR_Bonus = 0x0000;
		}

        /// <summary>
        /// Reads fields in exactly the order WriteBinary writes them; any change to one method must
        /// be made to the other. m_Difficulty appears at two positions in both, and the later value
        /// is the one kept. When the file version is below 1, nothing is read and the fields keep
        /// their current values.
        /// </summary>
        public IDravatroSerializable ReadBinary(BinaryReader aInput)
        {
            Int32 CurrentVersion = SaveGameManager.Instance.GetCurrentFileVersion();

 			if (CurrentVersion >= 1)
            {
                DravatroSerializer<Int32>.Read(aInput, ref this.m_CreditsPerGame);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_GameAudioVolume);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_AttractAudioVolume);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_TicketValue);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_PaymentType);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_RedemptionMode);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_RedemptionUnit);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_TicketFeedTime);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_MinimumPayout);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_JackpotPayout);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_JackpotMinimum);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_CanShareCredits);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_BonusGamesAverage);
                DravatroSerializer<float>.Read(aInput, ref this.m_TicketPerScore);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_Difficulty);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_ActivateBonus);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_NewJersey);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_FixedTickets);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_Language);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_WorldSelection);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_WorldTimer);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_CharacterSelection);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_CharacterTimer);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_StartGameFailSafeTimer);
                // The string sits between the settings and the counters, so everything after it
                // depends on the serializer's string format matching on both sides.
                DravatroSerializer<string>.Read(aInput, ref this.m_HugeStringToSave);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_LT_Games);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_LT_Credits);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_LT_Tickets);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_LT_Continues);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_LT_Bonus);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_LR_Games);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_LR_Credits);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_LR_Tickets);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_LR_Day);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_LR_Month);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_LR_Year);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_LR_Continues);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_LR_Bonus);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_BossValue);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_Difficulty);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_StartingJackpotValue);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_ContinueCost);
                DravatroSerializer<Int32>.Read(aInput, ref this.m_ContinueAmount);
            }
            return this;
        }

        /// <summary>
        /// Writes the fields as a flat sequence with no per-field tags. Reading works only by
        /// position, so this order is effectively the file format.
        /// </summary>
        public void WriteBinary(BinaryWriter aOutput)
        {
            DravatroSerializer<Int32>.Write(aOutput, this.m_CreditsPerGame);
            DravatroSerializer<Int32>.Write(aOutput, this.m_GameAudioVolume);
            DravatroSerializer<Int32>.Write(aOutput, this.m_AttractAudioVolume);
            DravatroSerializer<Int32>.Write(aOutput, this.m_TicketValue);
            DravatroSerializer<Int32>.Write(aOutput, this.m_PaymentType);
            DravatroSerializer<Int32>.Write(aOutput, this.m_RedemptionMode);
            DravatroSerializer<Int32>.Write(aOutput, this.m_RedemptionUnit);
            DravatroSerializer<Int32>.Write(aOutput, this.m_TicketFeedTime);
            DravatroSerializer<Int32>.Write(aOutput, this.m_MinimumPayout);
            DravatroSerializer<Int32>.Write(aOutput, this.m_JackpotPayout);
            DravatroSerializer<Int32>.Write(aOutput, this.m_JackpotMinimum);
            DravatroSerializer<Int32>.Write(aOutput, this.m_CanShareCredits);
            DravatroSerializer<Int32>.Write(aOutput, this.m_BonusGamesAverage);
            DravatroSerializer<float>.Write(aOutput, this.m_TicketPerScore);
            DravatroSerializer<Int32>.Write(aOutput, this.m_Difficulty);
            DravatroSerializer<Int32>.Write(aOutput, this.m_ActivateBonus);
            DravatroSerializer<Int32>.Write(aOutput, this.m_NewJersey);
            DravatroSerializer<Int32>.Write(aOutput, this.m_FixedTickets);
            DravatroSerializer<Int32>.Write(aOutput, this.m_Language);
            DravatroSerializer<Int32>.Write(aOutput, this.m_WorldSelection);
            DravatroSerializer<Int32>.Write(aOutput, this.m_WorldTimer);
            DravatroSerializer<Int32>.Write(aOutput, this.m_CharacterSelection);
            DravatroSerializer<Int32>.Write(aOutput, this.m_CharacterTimer);
            DravatroSerializer<Int32>.Write(aOutput, this.m_StartGameFailSafeTimer);
            DravatroSerializer<string>.Write(aOutput, this.m_HugeStringToSave);
            DravatroSerializer<Int32>.Write(aOutput, this.m_LT_Games);
            DravatroSerializer<Int32>.Write(aOutput, this.m_LT_Credits);
            DravatroSerializer<Int32>.Write(aOutput, this.m_LT_Tickets);
            DravatroSerializer<Int32>.Write(aOutput, this.m_LT_Continues);
            DravatroSerializer<Int32>.Write(aOutput, this.m_LT_Bonus);
            DravatroSerializer<Int32>.Write(aOutput, this.m_LR_Games);
            DravatroSerializer<Int32>.Write(aOutput, this.m_LR_Credits);
            DravatroSerializer<Int32>.Write(aOutput, this.m_LR_Tickets);
            DravatroSerializer<Int32>.Write(aOutput, this.m_LR_Day);
            DravatroSerializer<Int32>.Write(aOutput, this.m_LR_Month);
            DravatroSerializer<Int32>.Write(aOutput, this.m_LR_Year);
            DravatroSerializer<Int32>.Write(aOutput, this.m_LR_Continues);
            DravatroSerializer<Int32>.Write(aOutput, this.m_LR_Bonus);
            DravatroSerializer<Int32>.Write(aOutput, this.m_BossValue);
            DravatroSerializer<Int32>.Write(aOutput, this.m_Difficulty);
            DravatroSerializer<Int32>.Write(aOutput, this.m_StartingJackpotValue);
            DravatroSerializer<Int32>.Write(aOutput, this.m_ContinueCost);
            DravatroSerializer<Int32>.Write(aOutput, this.m_ContinueAmount);
        }
    }

    /// <summary>
    /// Does nothing when no save info exists yet. This method does not raise m_OnStatsReset;
    /// OnResetStats does that separately.
    /// </summary>
    public void ResetStats()
    {
        if (this.m_SaveInfo != null)
            this.m_SaveInfo.ResetStats();
    }

    /// <summary>
    /// Getters in this group return 0 when m_SaveInfo is null, but the setters do not check for
    /// null and need the data to be loaded or reset first.
    /// </summary>
    public int CreditsPerGame
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_CreditsPerGame;
            return 0;
        }
        set { this.m_SaveInfo.m_CreditsPerGame = value; }
    }
    public int GameAudioVolume
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_GameAudioVolume;
            return 0;
        }
        set { this.m_SaveInfo.m_GameAudioVolume = value; }
    }
    public int AttractAudioVolume
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_AttractAudioVolume;
            return 0;
        }
        set { this.m_SaveInfo.m_AttractAudioVolume = value; }
    }
    public int TicketValue
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_TicketValue;
            return 0;
        }
        set { this.m_SaveInfo.m_TicketValue = value; }
    }
    public int PaymentType
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_PaymentType;
            return 0;
        }
        set { this.m_SaveInfo.m_PaymentType = value; }
    }
    public int RedemptionMode
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_RedemptionMode;
            return 0;
        }
        set { this.m_SaveInfo.m_RedemptionMode = value; }
    }
    /// <summary>
    /// Despite the name, this returns the numeric unit (REDEMPTION_UNIT_TICKETS or
    /// REDEMPTION_UNIT_COUPONS), not text.
    /// </summary>
    public int RedemptionUnitName
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_RedemptionUnit;
            return 0;
        }
        set { this.m_SaveInfo.m_RedemptionUnit = value; }
    }
    public int TicketFeedTime
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_TicketFeedTime;
            return 0;
        }
        set { this.m_SaveInfo.m_TicketFeedTime = value; }
    }
    public int MinimumPayout
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_MinimumPayout;
            return 0;
        }
        set { this.m_SaveInfo.m_MinimumPayout = value; }
    }
    public int JackpotPayout
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_JackpotPayout;
            return 0;
        }
        set { this.m_SaveInfo.m_JackpotPayout = value; }
    }
    public int JackpotMinimum
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_JackpotMinimum;
            return 0;
        }
        set { this.m_SaveInfo.m_JackpotMinimum = value; }
    } 
    public int BonusGameAverage
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_BonusGamesAverage;
            return 0;
        }
        set { this.m_SaveInfo.m_BonusGamesAverage = value; }
    }
    public float TicketPerScore
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_TicketPerScore;
            return 0.0f;
        }
        set { this.m_SaveInfo.m_TicketPerScore = value; }
    }
    public int Difficulty
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_Difficulty;
            return 0;
        }
        set { this.m_SaveInfo.m_Difficulty = value; }
    }
    /// <summary>
    /// With no save info this reports true, like IsInRedemptionMode. Otherwise it is true only in
    /// redemption mode with FixedTickets at 0.
    /// </summary>
    public bool RedemptionWithoutFixedTickets
    {
        get
        {
            if (this.m_SaveInfo != null)
                return IsInRedemptionMode == true && this.FixedTickets == 0;
            return true;
        }
    }
    public int ActivateBonus
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_ActivateBonus;
            return 0;
        }
        set { this.m_SaveInfo.m_ActivateBonus = value; }
    }
    /// <summary>
    /// Unlike most accessors here, this reads m_SaveInfo without a null check, so it needs loaded
    /// data.
    /// </summary>
    public bool IsBonusActivated
    {
        get { return this.m_SaveInfo.m_ActivateBonus == ON; }
    }
    public int NewJerseySettings
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_NewJersey;
            return 0;
        }
        set { this.m_SaveInfo.m_NewJersey = value; }
    }
    public bool IsNewJersey
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_NewJersey == ON;
            return false;
        }
    }
    public int FixedTickets
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_FixedTickets;
            return 0;
        }
        set { this.m_SaveInfo.m_FixedTickets = value; }
    }
    public int Language
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_Language;
            return 0;
        }
        set { this.m_SaveInfo.m_Language = value; }
    }
    /// <summary>
    /// Has no null check and needs m_SaveInfo to be set. The nested class has a method with the
    /// same name and the same test.
    /// </summary>
    public bool IsCreditsPaymentType
    {
        get { return this.m_SaveInfo.m_PaymentType == PAYMENT_TYPE_CREDITS; }
    }
    /// <summary>
    /// Zero credits per game counts as free play; with no save info the game is also treated as
    /// free.
    /// </summary>
    public bool IsFreeGameMode
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_CreditsPerGame == 0;
            return true;
        }
    }
    /// <summary>
    /// Defaults to true when no save info exists. Any stored value other than REDEMPTION_MODE_TRUE
    /// counts as off.
    /// </summary>
    public bool IsInRedemptionMode
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_RedemptionMode == REDEMPTION_MODE_TRUE;
            return true;
        }
    }
    /// <summary>
    /// Defaults to true with no save info. Any value other than FEED_TICKETS_CONTINUOUS means
    /// feeding at the end of the game.
    /// </summary>
    public bool IsContinuousFeed
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_TicketFeedTime == FEED_TICKETS_CONTINUOUS;
            return true;
        }
    }
    public int CanShareCredits
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_CanShareCredits;
            return 0;
        }
        set { this.m_SaveInfo.m_CanShareCredits = value; }
    }
    public bool IsCreditsSharingEnabled
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_CanShareCredits == SHARING_ACTIVE;
            else
                return false;
        }
    }
    /// <summary>
    /// Requires redemption mode, the bonus switch on and FixedTickets at 0. Because it goes through
    /// IsBonusActivated, it needs m_SaveInfo to be set.
    /// </summary>
    public bool CanShowBonus
    {
        get { return this.IsInRedemptionMode == true && this.IsBonusActivated == true && this.FixedTickets == 0; }
    }
    /// <summary>
    /// Same as CanShowBonus but without the FixedTickets condition, so tickets can show while a
    /// fixed ticket amount is configured.
    /// </summary>
    public bool CanShowTickets
    {
        get { return IsInRedemptionMode == true && IsBonusActivated == true; }
    }
    /// <summary>
    /// Uses the same field as BonusGameAverage, but with no save info it falls back to 1 instead of
    /// 0.
    /// </summary>
    public int AverageGamesToWinBonus
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_BonusGamesAverage;
            return 1;
        }
        set { this.m_SaveInfo.m_BonusGamesAverage = value; }
    }
    public int LifeTimeGames
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_LT_Games;
            return 0;
        }
        set { this.m_SaveInfo.m_LT_Games = value; }
    }
    public int LifeTimeCredits
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_LT_Credits;
            return 0;
        }
        set { this.m_SaveInfo.m_LT_Credits = value; }
    }
    public int LifeTimeTickets
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_LT_Tickets;
            return 0;
        }
        set { this.m_SaveInfo.m_LT_Tickets = value; }
    }
    public int LifeTimeContinues
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_LT_Continues;
            return 0;
        }
        set { this.m_SaveInfo.m_LT_Continues = value; }
    }
    public int LifeTimeJackpots
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_LT_Bonus;
            return 0;
        }
        set { this.m_SaveInfo.m_LT_Bonus = value; }
    }
    public int LastResetGames
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_LR_Games;
            return 0;
        }
        set { this.m_SaveInfo.m_LR_Games = value; }
    }
    public int LastResetCredits
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_LR_Credits;
            return 0;
        }
        set { this.m_SaveInfo.m_LR_Credits = value; }
    }
    public int LastResetTickets
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_LR_Tickets;
            return 0;
        }
        set { this.m_SaveInfo.m_LR_Tickets = value; }
    }
    public int LastResetContinues
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_LR_Continues;
            return 0;
        }
        set { this.m_SaveInfo.m_LR_Continues = value; }
    }
    public int LastResetJackpots
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_LR_Bonus;
            return 0;
        }
        set { this.m_SaveInfo.m_LR_Bonus = value; }
    }
    public int LastResetYear
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_LR_Year;
            return 0;
        }
        set { this.m_SaveInfo.m_LR_Year = value; }
    }
    public int LastResetMonth
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_LR_Month;
            return 0;
        }
        set { this.m_SaveInfo.m_LR_Month = value; }
    }
    public int LastResetDay
    {
        get
        {
            if (this.m_SaveInfo != null)
                return this.m_SaveInfo.m_LR_Day;
            return 0;
        }
        set { this.m_SaveInfo.m_LR_Day = value; }
    }
    /// <summary>
    /// Computes the same ratio as GetAvgTicketPerGame(true) using RoundToInt, and returns 0 when no
    /// save info exists or no games were counted.
    /// </summary>
    public int LifeTimeAvgTicketPerGame
    {
        get
        {
            if (this.m_SaveInfo != null)
			{
				if (this.m_SaveInfo.GetGames(true) > 0)
					return Mathf.RoundToInt((float)this.m_SaveInfo.GetTickets(true) / this.m_SaveInfo.GetGames(true));
				else
					return 0;
			}
            return 0;
        }
    }
    public int LastResetAvgTicketPerGame
    {
        get
        {
            if (this.m_SaveInfo != null)
			{
                if (this.m_SaveInfo.GetGames(false) > 0)
                    return Mathf.RoundToInt((float)this.m_SaveInfo.GetTickets(false) / this.m_SaveInfo.GetGames(false));
                else
					return 0;
			}
            return 0;
        }
    }
    /// <summary>
    /// This accessor and the ones below, down to StartGameFailSafeTimer, use m_SaveInfo without a
    /// null check, in both get and set.
    /// </summary>
    public int WorldSelection
    {
        get
        {
            return this.m_SaveInfo.m_WorldSelection;
        }
        set
        {
            this.m_SaveInfo.m_WorldSelection = value;
        }
    }

    public bool IsWorldSelection
    {
        get
        {
            return this.m_SaveInfo.m_WorldSelection == ON;
        }
    }

    public int WorldSelectionTimer
    {
        get
        {
            return this.m_SaveInfo.m_WorldTimer;
        }
        set
        {
            this.m_SaveInfo.m_WorldTimer = value;
        }
    }

    public int CharacterSelection
    {
        get
        {
            return this.m_SaveInfo.m_CharacterSelection;
        }
        set
        {
            this.m_SaveInfo.m_CharacterSelection = value;
        }
    }

    public bool IsCharacterSelection
    {
        get
        {
            return this.m_SaveInfo.m_CharacterSelection == ON;
        }
    }

    public int CharacterSelectionTimer
    {
        get
        {
            return this.m_SaveInfo.m_CharacterTimer;
        }
        set
        {
            this.m_SaveInfo.m_CharacterTimer = value;
        }
    }

    public int StartGameFailSafeTimer
    {
        get
        {
            return this.m_SaveInfo.m_StartGameFailSafeTimer;
        }
        set
        {
            this.m_SaveInfo.m_StartGameFailSafeTimer = value;
        }
    }

    public int GlobalDataVersion { get { return this.m_GlobalDataVersion; } }
    public int HardMode { get { return this.m_HardMode; } }
    public bool TooManyCredits { get { return m_TooManyCredits; } }

    /// <summary>
    /// Clears the load and CMS flags so that any config check requested before LoadGame or
    /// ResetData is deferred.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        m_GameLoaded = false;
        m_CheckCMS = false;
        m_HardMode = 0;
    }

    /// <summary>
    /// Use this for initialization
    /// </summary>
    void Start()
    {
        // Registers under the runtime type name with load, save and reset delegates.
        // SaveGameManager then drives LoadGame, SaveGame or ResetData, and each of these ends in
        // InitAllValue.
        Singleton<SaveGameManager>.Instance.Register(this.GetType().ToString(), new DRAVATRO.SaveGame.RegisteredGameData.Load(LoadGame), new DRAVATRO.SaveGame.RegisteredGameData.Save(SaveGame), new DRAVATRO.SaveGame.RegisteredGameData.Reset(ResetData));
        // Hooks coin changes so that CheckCoins re-evaluates the credit limit on every coin event.
        Singleton<KaboomManager>.Instance.RegisterOnCoinEventCallback(this.OnCoinEvent);
    }

    /// <summary>
    ///  Update is called once per frame
    /// </summary>

    void Update()
    {
        // Each press of the operator key flips the popup, subject to the feeder-error and
        // attract-mode checks in ToggleOperatorMenu.
        if (DRAVATROInputManager.Instance.GetOperatorKeyDown() == true)
            this.ToggleOperatorMenu();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Calls Instance only when Exists reports the manager as present, so the callback is
        // removed only from a live manager.
        if (Singleton<KaboomManager>.Exists() == true)
        {
            Singleton<KaboomManager>.Instance.UnregisterOnCoinEventCallback(this.OnCoinEvent);
        }
	}

	/// <summary>
	/// Random.Range with int arguments excludes the upper bound, so every index is valid. For
	/// example, a pool of 60 characters yields indices 0 to 59.
	/// </summary>
	private string RandomString(int size)
	{
		string result = string.Empty;
        for (var i = 0; i < size; i++)
        {
            int randUp = UnityEngine.Random.Range(0, characters.Length);
            result += characters[randUp];
        }
		return result;
	}
 
	/// <summary>
	/// A feeder error takes priority: the operator key first dismisses the error (by closing it if
	/// the error popup window is found, or through OnErrorPopupClose if not) and does not toggle
	/// the menu in the same press. Outside attract mode the key does nothing.
	/// </summary>
	public void ToggleOperatorMenu()
    {
        if (Singleton<ArcadeManager>.Instance.FeederHasError() == true)
        {
            ErrorPopup lErrorCanvas = Singleton<WindowManager>.Instance.GetWindow(WindowID.ID.ErrorPopup) as ErrorPopup;
            if (lErrorCanvas != null)
            {
                Singleton<ArcadeManager>.Instance.CloseFeederError(true);
            }
            else
            {
                Singleton<ArcadeManager>.Instance.OnErrorPopupClose();
            }
            return;
        }

        if (Singleton<ArcadeManager>.Instance.m_InAttractMode == true)
        {
            if (this.m_IsOperatorActive == true)
            {
                OperatorPopup lOperatorCanvas = Singleton<WindowManager>.Instance.GetWindow(WindowID.ID.OperatorPopup) as OperatorPopup;
                // The active flag is cleared only when the popup window is found. If the window is
                // missing, the flag stays true and later presses keep trying to resume it.
                if (lOperatorCanvas != null)
                {
                    lOperatorCanvas.Resume();
                    this.m_IsOperatorActive = false;
                }
            }
            else
            {
                Singleton<WindowManager>.Instance.AddWindow(WindowID.ID.OperatorPopup, null);
                this.m_IsOperatorActive = true;
            }
        }
    }

    /// <summary>
    /// Only the non-manual path (false) in attract mode does anything: it resumes an open operator
    /// popup. Passing true has no effect.
    /// </summary>
    public void ToggleOperatorMenu(bool i_ManualToggle)
	{
		if (Singleton<ArcadeManager>.Instance.m_InAttractMode == true
            && i_ManualToggle == false)
		{
            OperatorPopup lOperatorCanvas = Singleton<WindowManager>.Instance.GetWindow(WindowID.ID.OperatorPopup) as OperatorPopup;
            if (lOperatorCanvas != null)
            {
                lOperatorCanvas.Resume();
            }
        }
    }

    #region OPERATOR POPUP EVENTS
    /// <summary>
    /// Checks for subscribers before invoking so that raising the event with none registered does
    /// not throw. The other raisers below follow the same pattern.
    /// </summary>
    public void OnOperatorPopupClose()
    {
        if (this.m_OnOperatorPopupResume != null)
            this.m_OnOperatorPopupResume();
    }

    public void RegisterOperatorPopupClose(OnOperatorPopupResume i_Callback)
    {
        this.m_OnOperatorPopupResume += i_Callback;
    }

    public void UnregisterOperatorPopupClose(OnOperatorPopupResume i_Callback)
    {
        this.m_OnOperatorPopupResume -= i_Callback;
    }

    public void OnOperatorPopupOpen()
    {
        if (this.m_OnOperatorPopupStart != null)
            this.m_OnOperatorPopupStart();
    }

    public void RegisterOperatorPopupOpen(OnOperatorPopupStart i_Callback)
    {
        this.m_OnOperatorPopupStart += i_Callback;
    }

    public void UnregisterOperatorPopupOpen(OnOperatorPopupStart i_Callback)
    {
        this.m_OnOperatorPopupStart -= i_Callback;
    }
    #endregion

    #region OPERATOR PARAMS EVENTS
    public void OnResetStats()
    {
        if (this.m_OnStatsReset != null)
            this.m_OnStatsReset();
    }

    public void RegisterStatsReset(OnStatsReset i_Callback)
    {
        this.m_OnStatsReset += i_Callback;
    }

    public void UnregisterStatsReset(OnStatsReset i_Callback)
    {
        this.m_OnStatsReset -= i_Callback;
    }

    public void OnCreditsCleared()
    {
        if (this.m_OnClearCredits != null)
            this.m_OnClearCredits();
    }

    public void RegisterClearCredits(OnClearCredits i_Callback)
    {
        this.m_OnClearCredits += i_Callback;
    }

    public void UnregisterClearCredits(OnClearCredits i_Callback)
    {
        this.m_OnClearCredits -= i_Callback;
    }
    #endregion

    #region OPERATOR PARAMS EVENTS
    /// <summary>
    /// Order matters: the save info must be created and given defaults before the random string is
    /// stored in it, and InitAllValue runs last to mark the game loaded and handle any deferred
    /// config check.
    /// </summary>
    public void ResetData()
    {
        this.m_SaveInfo = new OperatorMenuSaveInfo();
        this.m_SaveInfo.ResetData();
		this.m_SaveInfo.m_HugeStringToSave = RandomString(8500);
		InitAllValue();
    }

    /// <summary>
    /// Writes the save-info block and then m_HardMode. LoadGame must read them in the same order.
    /// </summary>
    public void SaveGame(BinaryWriter ao_OutputStream)
    {
        DravatroSerializerClass<OperatorMenuSaveInfo>.Write(ao_OutputStream, this.m_SaveInfo);
        DravatroSerializer<int>.Write(ao_OutputStream, this.m_HardMode);
    }

    public void LoadGame(BinaryReader ao_InputStream)
    {
        // Replaces m_SaveInfo with the deserialized instance before m_HardMode is read.
        // InitAllValue then completes the load.
        DravatroSerializerClass<OperatorMenuSaveInfo>.Read(ao_InputStream, out this.m_SaveInfo);
        DravatroSerializer<int>.Read(ao_InputStream, ref this.m_HardMode);
        InitAllValue();
    }

    /// <summary>
    /// Marks the data as loaded so that later CheckCMS calls send at once. When a check was
    /// deferred but the device is offline, the pending flag is dropped rather than retried.
    /// </summary>
    public void InitAllValue()
    {
        m_GameLoaded = true;
        Singleton<ScoreManager>.Instance.InitJackpot();

        if (m_CheckCMS == true)
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                SendConfigRequest();
            }
            else
            {
                m_CheckCMS = false;
            }
        }
    }

    /// <summary>
    /// There are three outcomes: loaded and online sends now, loaded and offline does nothing, and
    /// not loaded records the request for InitAllValue.
    /// </summary>
    public void CheckCMS()
    {
        if (m_GameLoaded == true)
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                SendConfigRequest();
            }
        }
        else
        {
            m_CheckCMS = true;
        }
    }

    private void SendConfigRequest()
    {
        // Throttles requests: with the default 300 seconds, a call 200 seconds after the last one
        // is skipped. The timestamp is updated before the payload is built, so a skipped call
        // never moves it.
        if (DateTime.Now.Subtract(m_LastCMSCall).TotalSeconds > m_SecondsBetweenCalls)
        {
            m_LastCMSCall = DateTime.Now;

            Dictionary<string, object> i_Arguments = new Dictionary<string, object>();

            Dictionary<string, object> lArgument = new Dictionary<string, object>();
            // The payload carries the current global data version and an empty admin_params
            // dictionary.
            lArgument.Add("version", m_GlobalDataVersion);
            lArgument.Add("admin_params", i_Arguments);
        }
    }

    private void Callback_GetConfig(int i_Result, object i_Data)
    {
        if (i_Result == ServerRequestManager.SUCCESS)
        {
            var lArgument = (Dictionary<string, object>)i_Data;
            // The "gdv" key is read by indexer, so a success reply without it throws
            // KeyNotFoundException before any config is applied.
            m_GlobalDataVersion = lArgument["gdv"].ResultToInt();
            if (lArgument.ContainsKey("config") == true)
            {
                var lConfig = (Dictionary<string, object>)lArgument["config"];
                if (lConfig.ContainsKey("minimum_fetch_delay") == true)
                {
                    // A server-supplied delay replaces the throttle for later SendConfigRequest
                    // calls. It is not part of the save stream, so it applies only until the next
                    // restart.
                    m_SecondsBetweenCalls = lConfig["minimum_fetch_delay"].ResultToInt();
                }
                // Saving happens only when the reply contains a config section; a reply with only
                // "gdv" updates memory without saving.
                Singleton<SaveGameManager>.Instance.SaveAllData();
            }
        }
    }

    private void GetOfflineConfig()
    {
    }

    public void ChangeAudioVolume()
    {
        if (m_SaveInfo != null)
		{
            // Volumes are divided by 20, so the default of 20 gives full volume 1.0 and 10 gives
            // 0.5. The attract volume applies while in attract mode and the game volume otherwise.
            AudioListener.volume = (Singleton<ArcadeManager>.Instance.m_InAttractMode == true) ? this.m_SaveInfo.m_AttractAudioVolume / 20.0f : this.m_SaveInfo.m_GameAudioVolume / 20.0f;
        }
    }

    public void CheckChangeAttractWindow()
    {
    }

    /// <summary>
    /// The four counts passed in are ignored; CheckCoins reads the current totals from
    /// KaboomManager itself.
    /// </summary>
    public void OnCoinEvent(UInt16 aUn16CoinCount1, UInt16 aUn16CoinCount2, UInt16 aUn16CoinCount3, UInt16 aUn16CoinCount4)
    {
        CheckCoins();
    }

    public void CheckCoins()
    {
        UInt16 lU16Coin1 = 0;
        UInt16 lU16Coin2 = 0;
        Singleton<KaboomManager>.Instance.GetCoinCount(ref lU16Coin1, ref lU16Coin2);
        // The sum is taken as int, so two UInt16 counts cannot wrap when added. For example, 25
        // and 15 give 40, which sets the flag, while 39 in total leaves it unchanged.
        int lCoins = lU16Coin1 + lU16Coin2;
        if (lCoins >= 40)
        {
            m_TooManyCredits = true;
            if (Singleton<ArcadeManager>.Instance.m_InAttractMode == true)
            {
            }
        }
    }

    /// <summary>
    /// Clears the flag and zeroes both coin counters, then toggles the operator menu. In attract
    /// mode that resumes an open popup or opens a closed one.
    /// </summary>
    public void ClearCredits()
    {
        m_TooManyCredits = false;
        if(Singleton<KaboomManager>.Instance != null)
       		 Singleton<KaboomManager>.Instance.SetCoinCount((ushort)0, (ushort)0);
        ToggleOperatorMenu();
    }

    public string GetLocString(string _id)
    {
        string returnValue = Singleton<LocalizationManager>.Instance.GetString(_id);

        // Any unit value other than REDEMPTION_UNIT_TICKETS uses the coupon word. This line needs
        // m_SaveInfo to be set.
        if (this.m_SaveInfo.m_RedemptionUnit == REDEMPTION_UNIT_TICKETS)
            returnValue = returnValue.Replace("{name}", Singleton<LocalizationManager>.Instance.GetString("ID_Ticket"));
        else
            returnValue = returnValue.Replace("{name}", Singleton<LocalizationManager>.Instance.GetString("ID_Coupon"));

        // Converts asterisks to line breaks after the name substitution. For example, "Win
        // {name}*now" becomes the ticket word on the first line and "now" on the second.
        returnValue = returnValue.Replace("*", "\n");

        return returnValue;
    }

    public string GetTicketType(bool i_ForcePoints = false)
    {
        return string.Empty;
    }

    /// <summary>
    /// The Add* wrappers forward to the save info only when it exists, so counts made before load
    /// or reset are dropped silently.
    /// </summary>
    public void AddGame()
    {
        if (m_SaveInfo != null)
		{
            m_SaveInfo.AddGame();
        }
    }

    public void AddTickets(int i_Amount)
    {
        if (m_SaveInfo != null)
		{
            m_SaveInfo.AddTickets(i_Amount);
        }
    }

	/// <summary>
	/// Goes through OperatorMenuSaveInfo.AddCredits, which also resumes an open operator popup in
	/// attract mode.
	/// </summary>
	public void AddCredits(int i_Amount)
    {
        if (m_SaveInfo != null)
		{
            m_SaveInfo.AddCredits(i_Amount);
        }
    }

    public void AddBonus()
    {
        if (m_SaveInfo != null)
        {
            m_SaveInfo.AddBonus();
        }
    }
    #endregion
    #endregion
}
#endregion
