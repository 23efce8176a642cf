/*
 * DifficultyManager loads the tweak asset once in Awake, copies its startup, stumble, per-action
 * and difficulty-setting lists into its own fields, and then releases the asset. It keeps a
 * difficulty value in 0..1 that IncreaseDifficulty and DecreaseDifficulty move and clamp, and that
 * SaveGameManager persists as a single float. At each game start that value is mapped to an index
 * into the settings list. The matching Setting becomes current, and the registered listeners
 * receive its global and boss tweak objects. Other callers read stumble times and per-action jump,
 * slide and web-swing values through getters keyed by character action type.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using DRAVATRO;
using DRAVATRO.Serialization;

public class DifficultyManager : Singleton<DifficultyManager>
{
    private const string INFOS_RESOURCES_PATH = "Difficulty/DifficultyInfos";

    private bool m_Pause;

    [Header("Difficulty")]
    public int m_MaxGameBeforeMinDifficulty = 200;
    [Range(0, 1)]
    public float m_DifficultyIncrementAfterWin = 0.5f;
    [Range(0, 1)]
    public float m_StartingDifficulty = 0.5f;

    private float m_CurrentDifficulty;
    /// <summary>
    /// The setter stores the value as given, without the 0..1 clamp that IncreaseDifficulty and
    /// DecreaseDifficulty apply; OnGameStart still clamps the index it derives from it.
    /// </summary>
    public float CurrentDifficulty
    {
        get { return m_CurrentDifficulty; }
        set { m_CurrentDifficulty = value; }
    }

    private int m_CurrentDifficultyIndex;
    public int CurrentDifficultyIndex
    {
        get { return m_CurrentDifficultyIndex; }
    }

    private List<DifficultyInfos.Setting> m_DifficultySettings = new List<DifficultyInfos.Setting>();
    DifficultyInfos.StartupTweaks m_StartupTweaks;
    DifficultyInfos.StumbleTweaks m_StumbleTweaks;
    List<DifficultyInfos.ActionTweaks> m_JumpTweaks;
    List<DifficultyInfos.ActionTweaks> m_WebSwingTweaks;
    List<DifficultyInfos.ActionTweaks> m_SlideTweaks;
    DifficultyInfos.Setting m_CurrentSetting;
    private List<DifficultyInfos.ConditionsWrapper> m_Conditions;
    private System.Action<DifficultyInfos.GlobalTweaks> m_OnNextGlobalTweaks;
    private System.Action<DifficultyInfos.BossTweaks> m_OnNextBossTweaks;
    
    public override void Awake()
    {
        base.Awake();

        SetupInfos();
    }

    // Use this for initialization
    void Start()
    {
        // Subscribing here rather than in Awake relies on the other managers' singletons being
        // ready by Start; the same handlers are detached in OnDestroy.
        GameplayManager.Instance.OnGameStart += new GameplayManager.GameStartAction(OnGameStart);
        GameplayManager.Instance.OnGameOver  += new GameplayManager.GameOverAction(OnGameOver);

        BossManager.Instance.RegisterOnBossDefeated(OnBossDefeated);

        SaveGameManager.Instance.Register(this.GetType().ToString(), LoadGame, SaveGame, ResetData);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        // Each manager is checked with Exists() before its instance is touched, so unsubscription
        // only reaches managers that are still present. Removing a freshly built delegate works
        // because delegate equality compares the target and method.
        if (GameplayManager.Exists())
        {
            GameplayManager.Instance.OnGameStart -= new GameplayManager.GameStartAction(OnGameStart);
            GameplayManager.Instance.OnGameOver  -= new GameplayManager.GameOverAction(OnGameOver);
        }

        if (BossManager.Exists())
        {
            BossManager.Instance.UnregisterOnBossDefeated(OnBossDefeated);
        }
    }

    void Update()
    {
    }

    public DifficultyInfos.StartupTweaks GetStartupTweaks()
    {
        return m_StartupTweaks;
    }

    public float GetRunStumbleTweaks ()
    {
        return m_StumbleTweaks.m_RunStumbleTime;
    }
    public float GetWebSwingStumbleTweaks()
    {
        return m_StumbleTweaks.m_WebSwingStumbleTime;
    }
    public float GetFreefallStumbleTweaks()
    {
        return m_StumbleTweaks.m_FreefallStumbleTime;
    }

    /// <summary>
    /// The list indices are fixed per type, so the asset must hold at least five jump, four slide
    /// and three web-swing entries. Each DROP variant shares its entry with the matching WEBSWING
    /// level, and any other type gets a new ActionTweaks whose two values are 1.0.
    /// </summary>
    DifficultyInfos.ActionTweaks GetActionTweaksByType(CharacterActions.eCharacterActionType i_Type)
    {
        switch (i_Type)
        {
            case CharacterActions.eCharacterActionType.JUMP: 
                return m_JumpTweaks[0];
            case CharacterActions.eCharacterActionType.JUMP_2:
                return m_JumpTweaks[1];
            case CharacterActions.eCharacterActionType.JUMP_3:
                return m_JumpTweaks[2];
            case CharacterActions.eCharacterActionType.JUMP_4:
                return m_JumpTweaks[3];
            case CharacterActions.eCharacterActionType.JUMP_5:
                return m_JumpTweaks[4];
            case CharacterActions.eCharacterActionType.SLIDE:
                return m_SlideTweaks[0];
            case CharacterActions.eCharacterActionType.SLIDE_2:
                return m_SlideTweaks[1];
            case CharacterActions.eCharacterActionType.SLIDE_3:
                return m_SlideTweaks[2];
            case CharacterActions.eCharacterActionType.SLIDE_4:
                return m_SlideTweaks[3];
            case CharacterActions.eCharacterActionType.WEBSWING:
            case CharacterActions.eCharacterActionType.WEBSWING_DROP:
                return m_WebSwingTweaks[0];
            case CharacterActions.eCharacterActionType.WEBSWING_2:
            case CharacterActions.eCharacterActionType.WEBSWING_DROP_2:
                return m_WebSwingTweaks[1];
            case CharacterActions.eCharacterActionType.WEBSWING_3:
            case CharacterActions.eCharacterActionType.WEBSWING_DROP_3:
                return m_WebSwingTweaks[2];
            default:
                return new DifficultyInfos.ActionTweaks();
        }
    }

    /// <summary>
    /// Jump types read Value1 as height and Value2 as length; slides use only Value1, and web
    /// swings use Value1 for swing distance and Value2 for drop distance.
    /// </summary>
    public float GetJumpHeightByType(CharacterActions.eCharacterActionType i_Type)
    {
        return GetActionTweaksByType(i_Type).m_Value1;
    }
    public float GetJumpLengthByType(CharacterActions.eCharacterActionType i_Type)
    {
        return GetActionTweaksByType(i_Type).m_Value2;
    }

    public float GetSlideLengthByType(CharacterActions.eCharacterActionType i_Type)
    {
        return GetActionTweaksByType(i_Type).m_Value1;
    }

    public float GetWebSwingDistByType(CharacterActions.eCharacterActionType i_Type)
    {
        return GetActionTweaksByType(i_Type).m_Value1;
    }
    public float GetWebSwingDropDistByType(CharacterActions.eCharacterActionType i_Type)
    {
        return GetActionTweaksByType(i_Type).m_Value2;
    }

    public AccuracyCalculator.AccuracyRatio[] GetCurrentAccuracyRatios()
    {
        return GetCurrentDifficultySetting().m_AccuracyRatios;
    }

    public int GetCurrentTutorialAccuracyRatioIndex()
    {
        return GetCurrentDifficultySetting().m_TutoAccuracyRatioIndex;
    }

    /// <summary>
    /// Before the first game start m_CurrentSetting is null, so the first setting in the list is
    /// returned, which needs the list to be non-empty.
    /// </summary>
    public DifficultyInfos.Setting GetCurrentDifficultySetting()
    {
        if (m_CurrentSetting == null)
        {
            return m_DifficultySettings[0];
        }
        return m_CurrentSetting;
    }

    #region Per time tweaks
    //This struct allow to register some values in the order the data come
    struct ConditionsChecker
    {
        struct CheckInfo
        {
            public int m_Value;
            public int m_Group;
            /// <summary>
            /// CheckInfo pairs a threshold value with the index of the condition group it belongs
            /// to.
            /// </summary>
            public CheckInfo (int i_Value, int i_Group) {
                m_Value = i_Value;
                m_Group = i_Group;
            }
        }
        /// <summary>
        /// m_ValuesReached is one list reused by every query, so a returned list is overwritten by
        /// the next Get call. m_CheckInfos holds the thresholds not yet reached.
        /// </summary>
        private List<int> m_ValuesReached;
        private List<CheckInfo> m_CheckInfos;
        /// <summary>
        /// The int argument is ignored; calling this constructor is what creates the two lists,
        /// since a default-initialised struct leaves them null.
        /// </summary>
        public ConditionsChecker (int i_UselessParameter)
        {
            m_ValuesReached = new List<int>();
            m_CheckInfos    = new List<CheckInfo>();
        }
        public void Add(int i_Value, int i_Group)
        {
            m_CheckInfos.Add(new CheckInfo(i_Value, i_Group));
        }
        public void Reset()
        {
            m_ValuesReached.Clear();
            m_CheckInfos.Clear();
        }
        /// <summary>
        /// Every matching entry is removed, and i is stepped back so the element that shifts into
        /// slot i is still tested. For example, with entries (30,0),(60,1),(30,2), GetIfEqual(30)
        /// returns [0,2] and leaves only (60,1). The other Get methods use the same loop with a
        /// different comparison.
        /// </summary>
        public List<int> GetIfEqual(int i_Value)
        {
            m_ValuesReached.Clear();
            for (int i=0 ; i<m_CheckInfos.Count ; i++)
            {
                if (i_Value == m_CheckInfos[i].m_Value)
                {
                    m_ValuesReached.Add(m_CheckInfos[i].m_Group);
                    m_CheckInfos.RemoveAt(i);
                    i--;
                }
            }
            return m_ValuesReached;
        }
        public List<int> GetIfGreaterOrEqual(int i_Value)
        {
            m_ValuesReached.Clear();
            for (int i = 0; i < m_CheckInfos.Count; i++)
            {
                if (i_Value >= m_CheckInfos[i].m_Value)
                {
                    m_ValuesReached.Add(m_CheckInfos[i].m_Group);
                    m_CheckInfos.RemoveAt(i);
                    i--;
                }
            }
            return m_ValuesReached;
        }
        public List<int> GetIfGreater(int i_Value)
        {
            m_ValuesReached.Clear();
            for (int i = 0; i < m_CheckInfos.Count; i++)
            {
                if (i_Value > m_CheckInfos[i].m_Value)
                {
                    m_ValuesReached.Add(m_CheckInfos[i].m_Group);
                    m_CheckInfos.RemoveAt(i);
                    i--;
                }
            }
            return m_ValuesReached;
        }
        public List<int> GetIfLowerOrEqual(int i_Value)
        {
            m_ValuesReached.Clear();
            for (int i = 0; i < m_CheckInfos.Count; i++)
            {
                if (i_Value <= m_CheckInfos[i].m_Value)
                {
                    m_ValuesReached.Add(m_CheckInfos[i].m_Group);
                    m_CheckInfos.RemoveAt(i);
                    i--;
                }
            }
            return m_ValuesReached;
        }
        public List<int> GetIfLower(int i_Value)
        {
            m_ValuesReached.Clear();
            for (int i = 0; i < m_CheckInfos.Count; i++)
            {
                if (i_Value < m_CheckInfos[i].m_Value)
                {
                    m_ValuesReached.Add(m_CheckInfos[i].m_Group);
                    m_CheckInfos.RemoveAt(i);
                    i--;
                }
            }
            return m_ValuesReached;
        }

        public bool ConditionsExist()
        {
            return m_CheckInfos.Count > 0;
        }
    }

    enum CheckType
    {
        Equal,
        Greater,
        Lower,
        GreaterOrEqual,
        LowerOrEqual,
    }
    #endregion

    private void SetupInfos()
    {
        DifficultyInfos l_DifficultyInfos = Resources.Load<DifficultyInfos>(INFOS_RESOURCES_PATH);
        if (l_DifficultyInfos != null)
        {
            // Loading runs only while m_StartupTweaks is still null, so a repeated call keeps the
            // first data. If the asset is not found, nothing is assigned.
            if (m_StartupTweaks == null)
            { 
                m_StartupTweaks   = l_DifficultyInfos.m_StartupTweaks;
                m_StumbleTweaks   = l_DifficultyInfos.m_StumbleTweaks;
                // The new lists hold the same element objects as the asset's lists, so the
                // settings and tweaks read later are those objects rather than duplicates.
                m_JumpTweaks      = new List<DifficultyInfos.ActionTweaks>(l_DifficultyInfos.m_JumpTweaks);
                m_WebSwingTweaks  = new List<DifficultyInfos.ActionTweaks>(l_DifficultyInfos.m_WebSwingTweaks);
                m_SlideTweaks     = new List<DifficultyInfos.ActionTweaks>(l_DifficultyInfos.m_SlideTweaks);
                m_DifficultySettings = new List<DifficultyInfos.Setting>(l_DifficultyInfos.m_Settings);

                Resources.UnloadAsset(l_DifficultyInfos);
            }
        }
    }

    private void SetDifficulty()
    {
        // The index comes from OnGameStart. The listeners receive the current setting's own
        // GlobalTweaks and BossTweaks instances, and each is invoked only when at least one
        // handler is registered.
        m_CurrentSetting = m_DifficultySettings[m_CurrentDifficultyIndex];

        if (m_OnNextGlobalTweaks != null)
        {
            m_OnNextGlobalTweaks(m_CurrentSetting.m_GlobalTweaks);
        }

        if (m_OnNextBossTweaks != null)
        {
            m_OnNextBossTweaks(m_CurrentSetting.m_BossTweaks);
        }
    }

    public void RegisterOnNextGlobalTweaks(System.Action<DifficultyInfos.GlobalTweaks> i_OnNextGlobalTweaks)
    {
        // Handlers are combined into a multicast delegate; registering the same one twice makes it
        // run twice per SetDifficulty, and each Unregister removes one occurrence.
        m_OnNextGlobalTweaks += i_OnNextGlobalTweaks;
    }

    public void UnregisterOnNextGlobalTweaks(System.Action<DifficultyInfos.GlobalTweaks> i_OnNextGlobalTweaks)
    {
        m_OnNextGlobalTweaks -= i_OnNextGlobalTweaks;
    }

    public void RegisterOnNextBossTweaks(System.Action<DifficultyInfos.BossTweaks> i_OnNextBossTweaks)
    {
        m_OnNextBossTweaks += i_OnNextBossTweaks;
    }

    public void UnregisterOnNextBossTweaks(System.Action<DifficultyInfos.BossTweaks> i_OnNextBossTweaks)
    {
        m_OnNextBossTweaks -= i_OnNextBossTweaks;
    }

    void OnGameStart()
    {
        // The 0..1 difficulty is scaled to the list size and truncated. With 4 settings, 0.5 gives
        // (int)2.0 = 2, and 1.0 gives 4, which the clamp lowers to 3. An empty list clamps to -1,
        // so at least one setting is required.
        m_CurrentDifficultyIndex = (int)(m_CurrentDifficulty * m_DifficultySettings.Count);
        m_CurrentDifficultyIndex = Mathf.Clamp(m_CurrentDifficultyIndex, 0, m_DifficultySettings.Count - 1);

        SetDifficulty();
    }

    void OnGameOver()
    {

    }

    void OnBossDefeated(bool i_Success)
    {
    }

    public void IncreaseDifficulty()
    {
        // With the default increment of 0.5, a difficulty of 0.5 reaches 1.0 after one win, and
        // further calls stay clamped at 1.0.
        m_CurrentDifficulty += m_DifficultyIncrementAfterWin;
        m_CurrentDifficulty = Mathf.Clamp01(m_CurrentDifficulty);
    }

    public void DecreaseDifficulty()
    {
        // Each call lowers difficulty by the reciprocal of the operator setting. For example, 10
        // average games gives a step of 0.1, clamped at 0.
        m_CurrentDifficulty -= 1.0f / Singleton<OperatorMenu>.Instance.AverageGamesToWinBonus;
        m_CurrentDifficulty = Mathf.Clamp01(m_CurrentDifficulty);
    }

    public void ResetData()
    {
        // This is the value used when SaveGameManager resets data, before anything has been loaded
        // or saved.
        m_CurrentDifficulty = m_StartingDifficulty;
    }
    
    public void SaveGame(BinaryWriter ao_OutputStream)
    {
        // Only m_CurrentDifficulty is written, as one float, and LoadGame reads it back in the
        // same order; any field added to the save must be added to both methods at the same
        // position.
        DravatroSerializer<float>.Write(ao_OutputStream, m_CurrentDifficulty);
    }

    public void LoadGame(BinaryReader ao_InputStream)
    {
        DravatroSerializer<float>.Read(ao_InputStream, ref m_CurrentDifficulty);
    }
}
