/*
 * Runs one boss encounter as a state machine. The pre-fight runs through Initiation and
 * ReflexThrowing, and once StartFight's window has loaded the fight moves through Intro, a
 * scripted run of Rumble and Attack steps, a Confrontation beatdown and a Finale. The public
 * callback methods each end a phase, usually by starting SetNewState, which reads the next entry
 * of the sequence picked for this fight and enters the matching state. OnButtonPressed sends each
 * press to ReflexHit or SmashHit depending on the current state. Tuning values are blended between
 * two difficulty tiers whenever OnNextBossTweaks fires, which must happen before StartPreBoss
 * because Initiation reads m_BossTweaks.
 */
using DRAVATRO;
using DRAVATRO_Audio;
using GarleRex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One instance per scene through Singleton&lt;BossManager&gt;. Every animation trigger and float
/// is sent to the camera animator, the boss animator and each player's animator together, so they
/// all change at the same moment.
/// </summary>
public class BossManager : Singleton<BossManager>
{

    /// <summary>
    /// Only entry 0 of the loaded difficulty list is kept as the boss sequence.
    /// </summary>
    private const string         INFOS_RESOURCES_PATH      = "Boss/BossSequence";
    private const string         BOSSTWEAKS_FULL_PATH      = "Boss/BossTweaks";

    /// <summary>
    /// Trigger names shared by the camera, boss and player animator controllers; SetTriggers fires
    /// one on all of them.
    /// </summary>
    private const string         BOSS_INTRO                      = "BossIntro";
    private const string         BOSS_INTRO_B                    = "BossIntroB";
    private const string         BOSS_RUMBLE_A                   = "BossRumbleA";
    private const string         BOSS_RUMBLE_B                   = "BossRumbleB";
    private const string         BOSS_RUMBLE_C                   = "BossRumbleC";
    private const string         BOSS_RUMBLE_D                   = "BossRumbleD";
    private const string         BOSS_ATTACK_01                  = "BossAttack01";
    private const string         BOSS_ATTACK_02                  = "BossAttack02";
    private const string         BOSS_ATTACK_03                  = "BossAttack03";
    private const string         BOSS_ATTACK_04                  = "BossAttack04";
    private const string         BOSS_ATTACK_MISS                = "BossAttackMiss";
    private const string         BOSS_ATTACK_HIT                 = "BossAttackHit";
    private const string         BOSS_CONFRONTINTRO              = "BossConfrontIntro";
    private const string         BOSS_CHANGEFEEDBACK             = "BossChangeFeedback";
    private const string         BOSS_FINALE                     = "BossFinale";
    private const string         BOSS_ESCAPE                     = "BossEscape";
    /// <summary>
    /// Float parameter that SetRumbleIndex sets to choose which step of the current rumble
    /// animation plays.
    /// </summary>
    private const string         BOSS_RUMBLE_INDEX               = "BossRumbleIndex";

    /// <summary>
    /// Bounds for ChangeAnimatorSpeed in the beatdown. Each smash adds 0.1 and each frame takes off
    /// 0.01, so from 1.0 five quick smashes reach 1.5, and 64 idle frames bring that back down to
    /// the 0.86 floor.
    /// </summary>
    private const float          MIN_ANIMATOR_SPEED              = 0.86f;
    private const float          MAX_ANIMATOR_SPEED              = 1.86f;

    /// <summary>
    /// Full rumble list, used to refill m_BossRumbleTriggerToUse. The working pool loses one entry
    /// at each QTE step and is refilled once it is empty.
    /// </summary>
    private List<string>         m_BossRumbleTrigger            = new List<string>(3) { BOSS_RUMBLE_A, BOSS_RUMBLE_B, BOSS_RUMBLE_C, BOSS_RUMBLE_D };
    private List<string>         m_BossRumbleTriggerToUse       = new List<string>(3) { BOSS_RUMBLE_A, BOSS_RUMBLE_B, BOSS_RUMBLE_C, BOSS_RUMBLE_D };
    /// <summary>
    /// Matches m_BossRumbleTrigger by position and gives the steps each rumble plays before a new
    /// pick: A 3, B 2, C 4, D 3.
    /// </summary>
    private List<int>            m_BossRumbleTriggerIndexCount  = new List<int>(4) { 3, 2, 4, 3 };
    /// <summary>
    /// OnAttackEnter draws from the working pool without putting entries back, so all four attacks
    /// play once before any repeats; OnIntroEnter also refills it at the start of each fight.
    /// </summary>
    private List<string>         m_BossAttackTrigger            = new List<string>(4) { BOSS_ATTACK_01, BOSS_ATTACK_02, BOSS_ATTACK_03, BOSS_ATTACK_04 };
    private List<string>         m_BossAttackTriggerToUse       = new List<string>(4) { BOSS_ATTACK_01, BOSS_ATTACK_02, BOSS_ATTACK_03, BOSS_ATTACK_04 };

    /// <summary>
    /// Compared as a string against BossInfo.m_BossName in SetSelectedBoss.
    /// </summary>
    [Enum(typeof(BossName))]     public     string m_SelectedBoss;
    
                                 public     List<BossInfo>    m_BossInfos        = new List<BossInfo>();

    /// <summary>
    /// Set by CreateBoss when Initiation is entered and returned to the pool in BossFightCompleted
    /// or on a pre-fight game over.
    /// </summary>
    [HideInInspector]            public     Boss              m_Boss;
    [HideInInspector]            public     BossPreFightAnchor m_BossPreFightAnchor;
    [HideInInspector]            public     BossSceneAnchor   m_BossAnchor;
    [HideInInspector]            public     Camera             m_GameCamera;

    private List<PlayersData>    m_PlayersData                                     = new List<PlayersData>();
    /// <summary>
    /// Per-fight values; the defaults here are overwritten by SetupValues when Intro is entered.
    /// m_BossLife is also the divisor for the life bar ratio.
    /// </summary>
    private int                  m_BossLife                                        = 50;
    private float                m_ConfrontationDamage                             = 1.0f;
    private float                m_QTEDamage                                       = 1.0f;
    private float                m_QTEDuration                                     = 0.35f;
    private float                m_ConfrontationDuration                           = 1.0f;
    private float                m_PayoutPerPress                                  = 1.0f;
    private float                m_PayoutPerPressBeatdown                          = 0.1f;
    private float                m_AttackDelay                                     = 0.5f;
    /// <summary>
    /// Counts won fights and is cleared only by Reset.
    /// </summary>
    private int                  m_NbOfBossDefeated                                = 0;

    private BossInfo             m_CurrentBossInfo                                 = null;
    /// <summary>
    /// Set by any successful ReflexHit during the current attack; AttackAnimDone reads it to choose
    /// hit or miss, so one player hitting counts as a hit for all.
    /// </summary>
    private bool                 m_ReflexHit                                       = false;
    /// <summary>
    /// Make sure the success or fail sound plays at most once per attack; OnAttackEnter clears
    /// them.
    /// </summary>
    private bool                 m_SuccessSFXPlayed                                = false;
    private bool                 m_FailSFXPlayed                                   = false;
    /// <summary>
    /// Beatdown countdown in seconds, set from m_ConfrontationDuration when ConfrontationAttack is
    /// entered.
    /// </summary>
    private float                m_StunTimer                                       = 0.0f;    
    private bool                 m_Success                                         = false;

    private BossFightWindow       m_BossWindow                                      = null;
    private StateMachine         m_StateMachine                                    = null;
    private Animator             m_CameraAnimator                                  = null;
    private Animator             m_BossAnimator                                    = null;
    private Animator             m_BossAnchorAnimator                              = null;
    /// <summary>
    /// Stays null until SetupInfos has loaded the tweak asset; every field is the blend computed in
    /// SetupBossTweaks.
    /// </summary>
    private BossTweaks.BossTweaksByDifficulty 
                                 m_BossTweaks                                      = null;

    private BossSequence         m_BossSequence                                    = null;
    /// <summary>
    /// Steps of the sequence chosen for this fight. m_SequenceIndex is the next entry SetNewState
    /// reads, so the step now playing is the one before it.
    /// </summary>
    private List<BossSequenceInfo.SequenceInfo> m_SequenceInfos                    = null;
    /// <summary>
    /// The rumble last picked; the next QTE step removes it from the working pool.
    /// </summary>
    private string               m_RumbleToRemove                                  = string.Empty;
    /// <summary>
    /// m_CurrentRumbleIndex points into the shrinking working pool, while m_RumbleIndex counts the
    /// steps of the current rumble already played.
    /// </summary>
    private int                  m_CurrentRumbleIndex                              = 0;
    private int                  m_SequenceIndex                                   = 0;
    private int                  m_RumbleIndex                                     = 0;

    /// <summary>
    /// Pooled scene objects: m_WebIntro goes back to the pool in IntroAnimDone, m_GunIntro in
    /// OnFinaleEnter and m_Web in FinaleAnimDone.
    /// </summary>
    private GameObject           m_Web                                             = null;
    private GameObject           m_WebIntro                                        = null;
    private GameObject           m_GunIntro                                        = null;
    /// <summary>
    /// Kept so StopSlowMotion can cancel the pending timer when every player hits early.
    /// </summary>
    private Coroutine            m_SlowMotionRoutine                               = null;

    /// <summary>
    /// Multicast listeners told whether the fight was won, after the result state has been
    /// requested.
    /// </summary>
    private Action<bool>         m_OnBossDefeated                                  = null;
    /// <summary>
    /// Lets IntroPlan1Done run only once for each Intro.
    /// </summary>
    private bool                 m_Plan1Done                                       = false;

    /// <summary>
    /// Cast to int to give the state machine its state ids; CurrentState casts back.
    /// </summary>
    public enum BossState
    {
        Initiation,
        ReflexThrowing,
        Intro,
        Rumble,
        Attack,
        Confrontation,
        ConfrontationAttack,
        Finale,
        Wait
    }
   
    public enum BossName
    {
        Vulture
    }

    // Boss Management
    public int CurrentBossHealth()
    {
        // m_Boss is only set once Initiation has run; before that this dereferences null.
        return m_Boss.Life;
    }

    public int TotalBossHealth
    {
        get
        {
            // m_PlayersData only holds players who were alive when StartFight ran, so one survivor
            // selects the single-player life.
            if(m_PlayersData.Count == 1)
                return m_BossTweaks.m_BossLifeSingle;
            else
                return m_BossTweaks.m_BossLifeMulti;
        }
    }

    public int NbOfBossDefeated
    {
        get
        {
            return m_NbOfBossDefeated;
        }
    }

    public string GetLocalizedBossName()
    {
        // Used when no BossInfo matched m_SelectedBoss.
        if(m_CurrentBossInfo == null)
            return "Error";
        return LocalizationManager.Instance.GetString(m_CurrentBossInfo.m_LocalizedName);
    }

    public float GetAttackDelay()
    {
        return m_AttackDelay;
    }

    public PlayersData GetPlayerData(int i_ID)
    {
        // Linear search by player id; returns null for a player who was dead at StartFight.
        // ReflexHit, ResetReflexTrigger, OnActivateReflexTrigger and the hit callback registration
        // use the result directly, so they need an id that is in the fight.
        for(int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++ PlayersDataIndex)
        {
            if(m_PlayersData[PlayersDataIndex].m_PlayerID == i_ID)
                return m_PlayersData[PlayersDataIndex];
        }
        return null;
    }

    public BossState CurrentState
    {
        get
        {
            // Throws if read before Start has built the state machine.
            return (BossState)m_StateMachine.CurrentState;
        }
    }

    // Monobehaviour
    private void Start()
    {
        // StartFight later finds the camera animator on this camera's parents.
        m_GameCamera = Camera.main;

        // This registration is the only path that loads the sequence and tweak assets.
        DifficultyManager.Instance.RegisterOnNextBossTweaks(OnNextBossTweaks);

        // Leaves the machine in Wait, which StartPreBoss's default branch relies on.
        InitSM();

        SetSelectedBoss();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        if(DifficultyManager.Exists())
        {
            DifficultyManager.Instance.UnregisterOnNextBossTweaks(OnNextBossTweaks);
        }
    }

    private void LateUpdate()
    {
        // UPDATE callbacks such as OnConfrontationAttackUpdate run here, after every Update of the
        // frame.
        m_StateMachine.OnUpdate();

        // God mode presses for each player every frame: an open reflex trigger is hit at once, and
        // every player smashes on every frame of the beatdown.
        if(GameplayManager.Instance.m_GodMode)
        {
            for(int PlayerIndex = 0; PlayerIndex < m_PlayersData.Count; ++ PlayerIndex)
            {
                switch((BossState)m_StateMachine.CurrentState)
                {
                case BossState.Attack:
                case BossState.Rumble :
                    if(m_PlayersData[PlayerIndex].m_ReflexTriggerActive)
                        ReflexHit(m_PlayersData[PlayerIndex].m_PlayerID);
                    break;
                case BossState.ConfrontationAttack :
                    SmashHit(m_PlayersData[PlayerIndex].m_PlayerID);
                    break;
                }
            }
        }
    }

    // Setup
    private void SetSelectedBoss()
    {
        // We need to setup BossInfo that match our future boss name
        for(int Index = 0; Index < m_BossInfos.Count; ++ Index)
        {
            // If no entry matches, m_CurrentBossInfo stays null and GetLocalizedBossName returns
            // its fallback.
            if(m_SelectedBoss == m_BossInfos[Index].m_BossName)
            {
                m_CurrentBossInfo = m_BossInfos[Index];                
                break;
            }
        }
    }

    private void SetupInfos()
    {
        // Setup Boss Flow Manager
        BossSequenceDifficulty Sequences = Resources.Load(INFOS_RESOURCES_PATH) as BossSequenceDifficulty;
        // When the asset is missing, m_BossSequence keeps its last value, which is null on first
        // load; StartFight then fails when it reads it.
        if(Sequences != null)
        {
            m_BossSequence = Sequences.m_BossSequenceDifficulty[0];
            Resources.UnloadAsset(Sequences);
        }

        // Setup Boss values 
        BossTweaks BossTweaks = Resources.Load(BOSSTWEAKS_FULL_PATH) as BossTweaks;
        if(BossTweaks != null)
        {
            // Created once and then overwritten field by field on every tweak update.
            if(m_BossTweaks == null)
                m_BossTweaks = new BossTweaks.BossTweaksByDifficulty();
            SetupBossTweaks(BossTweaks);
            Resources.UnloadAsset(BossTweaks);
        }
    }

    /// <summary>
    /// Every value is blended between tier 0 and tier 1 of the asset. For example, single-player
    /// life 40 and 80 at difficulty 0.25 gives 50. The int casts truncate, so 50.9 becomes 50.
    /// </summary>
    private void SetupBossTweaks(BossTweaks i_Tweaks)
    {
        m_BossTweaks.m_BossLifeSingle                 = (int)SetupTweakValue(i_Tweaks.m_BossTweaks[0].m_BossLifeSingle, i_Tweaks.m_BossTweaks[1].m_BossLifeSingle);
        m_BossTweaks.m_BossLifeMulti                  = (int)SetupTweakValue(i_Tweaks.m_BossTweaks[0].m_BossLifeMulti, i_Tweaks.m_BossTweaks[1].m_BossLifeMulti);
        m_BossTweaks.m_ConfrontationDamageMulti       = SetupTweakValue(i_Tweaks.m_BossTweaks[0].m_ConfrontationDamageMulti, i_Tweaks.m_BossTweaks[1].m_ConfrontationDamageMulti);
        m_BossTweaks.m_ConfrontationDamageSingle      = SetupTweakValue(i_Tweaks.m_BossTweaks[0].m_ConfrontationDamageSingle, i_Tweaks.m_BossTweaks[1].m_ConfrontationDamageSingle);
        m_BossTweaks.m_ConfrontationDurationMulti     = SetupTweakValue(i_Tweaks.m_BossTweaks[0].m_ConfrontationDurationMulti, i_Tweaks.m_BossTweaks[1].m_ConfrontationDurationMulti);
        m_BossTweaks.m_ConfrontationDurationSingle    = SetupTweakValue(i_Tweaks.m_BossTweaks[0].m_ConfrontationDurationSingle, i_Tweaks.m_BossTweaks[1].m_ConfrontationDurationSingle);
        m_BossTweaks.m_PayoutPerPressQTE              = SetupTweakValue(i_Tweaks.m_BossTweaks[0].m_PayoutPerPressQTE, i_Tweaks.m_BossTweaks[1].m_PayoutPerPressQTE);
        m_BossTweaks.m_PayoutPerPressBeatdown         = SetupTweakValue(i_Tweaks.m_BossTweaks[0].m_PayoutPerPressBeatdown, i_Tweaks.m_BossTweaks[1].m_PayoutPerPressBeatdown);
        m_BossTweaks.m_QTEDamageMulti                 = SetupTweakValue(i_Tweaks.m_BossTweaks[0].m_QTEDamageMulti, i_Tweaks.m_BossTweaks[1].m_QTEDamageMulti);
        m_BossTweaks.m_QTEDamageSingle                = SetupTweakValue(i_Tweaks.m_BossTweaks[0].m_QTEDamageSingle, i_Tweaks.m_BossTweaks[1].m_QTEDamageSingle);
        m_BossTweaks.m_QTEDuration                    = SetupTweakValue(i_Tweaks.m_BossTweaks[0].m_QTEDuration, i_Tweaks.m_BossTweaks[1].m_QTEDuration);
        m_BossTweaks.m_AttackDelay                    = SetupTweakValue(i_Tweaks.m_BossTweaks[0].m_AttackDelay, i_Tweaks.m_BossTweaks[1].m_AttackDelay);
    }

    private float SetupTweakValue(float i_Value1, float i_Value2)
    {
        // Mathf.Lerp clamps its third argument to [0,1], so a difficulty outside that range
        // returns one of the two tier values.
        return Mathf.Lerp(i_Value1, i_Value2, DifficultyManager.Instance.CurrentDifficulty);
    }

    private void ResetRumbleTrigger()
    {
        // Refills the working pool in the order of the full list; the random pick in SetNewState
        // makes the order irrelevant.
        m_BossRumbleTriggerToUse.Clear();
        for(int i = 0; i < m_BossRumbleTrigger.Count; ++i)
        {
            m_BossRumbleTriggerToUse.Add(m_BossRumbleTrigger[i]);
        }
    }

    private void ResetAttackTrigger()
    {
        m_BossAttackTriggerToUse.Clear();
        for(int i = 0; i < m_BossAttackTrigger.Count; ++i)
        {
            m_BossAttackTriggerToUse.Add(m_BossAttackTrigger[i]);
        }
    }

    // State Machine Management
    private void InitSM()
    {
        // Each state gets a LOAD callback. ReflexThrowing also gets an UNLOAD to drop the
        // game-over handler, and Rumble and ConfrontationAttack get per-frame UPDATE callbacks.
        m_StateMachine = new StateMachine();

        m_StateMachine.AddState((int)BossState.Wait);
        m_StateMachine.AddCallback((int)BossState.Wait, StateMachine.CallbackType.LOAD, OnWaitEnter);

        m_StateMachine.AddState((int)BossState.Initiation);
        m_StateMachine.AddCallback((int)BossState.Initiation, StateMachine.CallbackType.LOAD, OnInitiationEnter);

        m_StateMachine.AddState((int)BossState.ReflexThrowing);
        m_StateMachine.AddCallback((int)BossState.ReflexThrowing, StateMachine.CallbackType.LOAD, OnReflexThrowingEnter);
        m_StateMachine.AddCallback((int)BossState.ReflexThrowing, StateMachine.CallbackType.UNLOAD, OnReflexThrowingExit);

        m_StateMachine.AddState((int)BossState.Intro);
        m_StateMachine.AddCallback((int)BossState.Intro, StateMachine.CallbackType.LOAD, OnIntroEnter);

        m_StateMachine.AddState((int)BossState.Rumble);
        m_StateMachine.AddCallback((int)BossState.Rumble, StateMachine.CallbackType.LOAD, OnRumbleEnter);
        m_StateMachine.AddCallback((int)BossState.Rumble, StateMachine.CallbackType.UPDATE, OnRumbleUpdate);

        m_StateMachine.AddState((int)BossState.Attack);
        m_StateMachine.AddCallback((int)BossState.Attack, StateMachine.CallbackType.LOAD, OnAttackEnter);

        m_StateMachine.AddState((int)BossState.Confrontation);
        m_StateMachine.AddCallback((int)BossState.Confrontation, StateMachine.CallbackType.LOAD, OnConfrontationEnter);

        m_StateMachine.AddState((int)BossState.ConfrontationAttack);
        m_StateMachine.AddCallback((int)BossState.ConfrontationAttack, StateMachine.CallbackType.LOAD, OnConfrontationAttackEnter);
        m_StateMachine.AddCallback((int)BossState.ConfrontationAttack, StateMachine.CallbackType.UPDATE, OnConfrontationAttackUpdate);

        m_StateMachine.AddState((int)BossState.Finale);
        m_StateMachine.AddCallback((int)BossState.Finale, StateMachine.CallbackType.LOAD, OnFinaleEnter);

        // Starting in Wait means the first StartPreBoss call enters Initiation.
        m_StateMachine.SetState((int)BossState.Wait);
    }

    private void OnWaitEnter()
    {
    }

    /// <summary>
    /// A passing state: it creates the boss, arms its gun, starts watching for game over and moves
    /// straight to ReflexThrowing. It needs m_BossTweaks to be loaded.
    /// </summary>
    private void OnInitiationEnter()
    {
        CreateBoss();
        m_AttackDelay = m_BossTweaks.m_AttackDelay;
        m_Boss.GunActivation(true);

        // Removed again when ReflexThrowing exits or when the handler itself fires, so game over
        // only matters during the pre-fight.
        GameplayManager.Instance.OnGameOver += OnGameOverDuringPreBossState;

        m_StateMachine.SetState((int)BossState.ReflexThrowing);
    }

    private void OnReflexThrowingEnter()
    {
        AudioManager.Instance.Play(AudioID_Global.vo_vulture_taunt_pursuit);
    }

    private void OnReflexThrowingExit()
    {
        GameplayManager.Instance.OnGameOver -= OnGameOverDuringPreBossState;
    }

    private void OnGameOverDuringPreBossState()
    {
        // Removing a handler that is no longer subscribed has no effect, so the overlap with
        // OnReflexThrowingExit when moving to Wait does no harm.
        GameplayManager.Instance.OnGameOver -= OnGameOverDuringPreBossState;
        m_StateMachine.SetState((int)BossState.Wait);
        m_Boss.Pool();                                                
    }

    /// <summary>
    /// Entered from OnBossWindowLoaded. Values are set up first because the hit handlers and the
    /// life bar read them for the rest of the fight.
    /// </summary>
    private void OnIntroEnter()
    {
        SetupValues();

        m_Boss.m_InBossFight = true;
        
        AudioManager.Instance.Play(AudioID_Global.vo_vulture_taunt_prefight);

        m_Plan1Done = false;

        m_BossWindow.SpeedFXToggle(false);
        ResetAttackTrigger();

        // Dead players stay hidden for the whole fight; the mesh loop in AttackAnimResultDone
        // skips them.
        CheckForDeadPlayers();

        for(int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++ PlayersDataIndex)
        {
            // Each PlayersData is its own list entry here, so this lookup returns the element
            // being looped over.
            GetPlayerData(m_PlayersData[PlayersDataIndex].m_PlayerID).m_CanHitTrigger = true;
        }

        // Vertical field of view in degrees for the fight framing.
        m_GameCamera.fieldOfView = 37;
        for(int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++ PlayersDataIndex)
        {
            // Resets each player animator's own offset under the character that Reposition placed
            // on an anchor slot.
            m_PlayersData[PlayersDataIndex].m_PlayerAnimator.transform.localPosition = Vector3.zero;
        }
        SetTriggers(BOSS_INTRO);
    }

    // Callback
    public void IntroPlan1Done()
    {
        // Called from outside, possibly more than once; the flag lets the second intro part start
        // only once per Intro.
        if(!m_Plan1Done)
        {
            SetTriggers(BOSS_INTRO_B);
            AudioManager.Instance.Play(AudioID_Global.vo_sm_taunt_prefight);

            // Turned 180 degrees about Y. Parenting with worldPositionStays false keeps the zero
            // position as an offset from the anchor.
            m_WebIntro = Singleton<PoolManager>.Instance.GetObjectForType(PoolObjectType.Web.ToString(), Vector3.zero, Quaternion.Euler(0.0f, 180.0f, 0.0f));
            m_WebIntro.transform.SetParent(m_BossAnchor.transform, false);

            m_GunIntro = Singleton<PoolManager>.Instance.GetObjectForType(PoolObjectType.BossGun.ToString(), Vector3.zero, Quaternion.identity);
            m_GunIntro.transform.SetParent(m_BossAnchor.transform, false);
            m_GunIntro.GetComponentInChildren<Animator>().SetTrigger(BOSS_INTRO_B);

            m_WebIntro.GetComponent<Web>().WebAnimator.SetTrigger(BOSS_INTRO_B);
            m_Plan1Done = true;
        }
    }

    /// <summary>
    /// Ends the intro: the intro web goes back to the pool, the gun is turned off and the rumble
    /// step count is reset, so the first rumble step picks a new trigger.
    /// </summary>
    public void IntroAnimDone()
    {
        Singleton<PoolManager>.Instance.PoolObject(m_WebIntro);

        m_Boss.GunActivation(false);        
        m_RumbleIndex = 0;
        SetRumbleIndex(0);
        StartCoroutine(SetNewState());
    }

    private void OnRumbleEnter()
    {
    }

    private void OnRumbleUpdate()
    {
    }

    /// <summary>
    /// Every finished rumble step moves the sequence on by one entry.
    /// </summary>
    public void RumbleAnimDone()
    {
        StartCoroutine(SetNewState());
    }

    private void OnAttackEnter()
    {
        // When no alive player is flagged for this step, the attack is skipped through the same
        // path a finished attack takes.
        if(!CanDoQTE())
        {
            AttackAnimResultDone();
            return;
        }

        m_BossWindow.SpeedFXToggle(true);
        for(int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++ PlayersDataIndex)
        {
            GetPlayerData(m_PlayersData[PlayersDataIndex].m_PlayerID).m_CanHitTrigger = true;
        }
        m_ReflexHit = false;
        m_SuccessSFXPlayed = false;
        m_FailSFXPlayed = false;

        // Clears hit or miss triggers left over from the previous attack so that no animator plays
        // an old result.
        ResetTriggers(BOSS_ATTACK_HIT);
        ResetTriggers(BOSS_ATTACK_MISS);

        if(m_BossAttackTriggerToUse.Count == 0)
            ResetAttackTrigger();

        // Range with int bounds excludes the upper bound, so Rnd is always a valid index into the
        // pool.
        int Rnd = UnityEngine.Random.Range(0, m_BossAttackTriggerToUse.Count);
        SetTriggers(m_BossAttackTriggerToUse[Rnd]);
        m_BossAttackTriggerToUse.Remove(m_BossAttackTriggerToUse[Rnd]);

        ActivateTrigger();
    }

    /// <summary>
    /// A player counts only if alive and flagged by the sequence entry before m_SequenceIndex. For
    /// example, an entry with player one true and player two false, with player one dead, gives
    /// false.
    /// </summary>
    private bool CanDoQTE()
    {
        bool HitP1 = false;
        bool HitP2 = false;

        for (int index = 0; index < GameplayManager.Instance.Players.Count; index++)
        {
            if(GameplayManager.Instance.Players[index].Character.m_CharacterId == PlayerID.One && !GameplayManager.Instance.Players[index].Character.IsDeadOrDying)
            {
                HitP1 = m_SequenceInfos[m_SequenceIndex - 1].m_Player1;
            }
            else if (GameplayManager.Instance.Players[index].Character.m_CharacterId == PlayerID.Two && !GameplayManager.Instance.Players[index].Character.IsDeadOrDying)
            {
                HitP2 = m_SequenceInfos[m_SequenceIndex - 1].m_Player2;
            }
        }

        if (!HitP1 && !HitP2)
            return false;

        return true;
    }

    /// <summary>
    /// Runs the same alive-and-flagged test as CanDoQTE and passes both results to the window to
    /// show each player's prompt.
    /// </summary>
    private void ActivateTrigger()
    {
        AudioManager.Instance.Play(AudioID_Global.bossfight_attack_prompt);

        bool HitP1 = false;
        bool HitP2 = false;

        for (int index = 0; index < GameplayManager.Instance.Players.Count; index++)
        {
            if(GameplayManager.Instance.Players[index].Character.m_CharacterId == PlayerID.One && !GameplayManager.Instance.Players[index].Character.IsDeadOrDying)
            {
                HitP1 = m_SequenceInfos[m_SequenceIndex - 1].m_Player1;
            }
            else if (GameplayManager.Instance.Players[index].Character.m_CharacterId == PlayerID.Two && !GameplayManager.Instance.Players[index].Character.IsDeadOrDying)
            {
                HitP2 = m_SequenceInfos[m_SequenceIndex - 1].m_Player2;
            }
        }

        m_BossWindow.ActivateTriggers(HitP1, HitP2);
    }

    /// <summary>
    /// Hides the meshes of dead players by looping over each character's renderers.
    /// </summary>
    private void CheckForDeadPlayers()
    {
        for (int index = 0; index < GameplayManager.Instance.Players.Count; index++)
        {
            if (GameplayManager.Instance.Players[index].Character.m_CharacterId == PlayerID.One && GameplayManager.Instance.Players[index].Character.IsDeadOrDying)
            {
                for (int MRIndex = 0; MRIndex < GameplayManager.Instance.Players[index].Character.MeshRenderer.Length; MRIndex++)
                {
                    GameplayManager.Instance.Players[index].Character.MeshRenderer[MRIndex].enabled = false;
                }
            }
            else if (GameplayManager.Instance.Players[index].Character.m_CharacterId == PlayerID.Two && GameplayManager.Instance.Players[index].Character.IsDeadOrDying)
            {
                for (int MRIndex = 0; MRIndex < GameplayManager.Instance.Players[index].Character.MeshRenderer.Length; MRIndex++)
                {
                    GameplayManager.Instance.Players[index].Character.MeshRenderer[MRIndex].enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Only alive players change; dead players keep whatever visibility they had.
    /// </summary>
    public void SetPlayerMesh(bool i_P1, bool i_P2)
    {
        for (int index = 0; index < GameplayManager.Instance.Players.Count; index++)
        {
            if (GameplayManager.Instance.Players[index].Character.m_CharacterId == PlayerID.One && !GameplayManager.Instance.Players[index].Character.IsDeadOrDying)
            {
                for (int MRIndex = 0; MRIndex < GameplayManager.Instance.Players[index].Character.MeshRenderer.Length; MRIndex++)
                {
                    GameplayManager.Instance.Players[index].Character.MeshRenderer[MRIndex].enabled = i_P1;
                }
            }
            else if (GameplayManager.Instance.Players[index].Character.m_CharacterId == PlayerID.Two && !GameplayManager.Instance.Players[index].Character.IsDeadOrDying)
            {
                for (int MRIndex = 0; MRIndex < GameplayManager.Instance.Players[index].Character.MeshRenderer.Length; MRIndex++)
                {
                    GameplayManager.Instance.Players[index].Character.MeshRenderer[MRIndex].enabled = i_P2;
                }
            }
        }
    }

    /// <summary>
    /// Players who already lost m_CanHitTrigger by pressing too early (see ReflexHit) get fail and
    /// miss feedback here. If at least one player can still hit, the boss, camera and player
    /// animators drop to 0.05 speed and the flagged players' reflex triggers open.
    /// </summary>
    public void StartSlowMotion()
    {
        bool ShowHit = false;
        for(int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++ PlayersDataIndex)
        {
            m_PlayersData[PlayersDataIndex].m_CanShowMissFX = true;
            if(!m_PlayersData[PlayersDataIndex].m_CanHitTrigger )
            {
                m_BossWindow.FailFX();
                m_BossWindow.ActivateMissFeedback(m_PlayersData[PlayersDataIndex].m_PlayerID, true);
                m_PlayersData[PlayersDataIndex].m_CanShowMissFX = false;
            }
            else
            {
                ShowHit = true;
            }
        }

        if (ShowHit)
        {
            m_BossWindow.ChangeTriggerSaturation(false);
            m_BossAnimator.speed = 0.05f;
            m_CameraAnimator.speed = 0.05f;
            for(int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++ PlayersDataIndex)
            {
                // Player id 0 reads the entry's first-player flag and id 1 reads the second.
                if(m_PlayersData[PlayersDataIndex].m_PlayerID == 0)
                {
                    if(m_SequenceInfos[m_SequenceIndex - 1].m_Player1)
                        OnActivateReflexTrigger(m_PlayersData[PlayersDataIndex].m_PlayerID);
                }
                else if (m_PlayersData[PlayersDataIndex].m_PlayerID == 1)
                {
                    if (m_SequenceInfos[m_SequenceIndex - 1].m_Player2)
                        OnActivateReflexTrigger(m_PlayersData[PlayersDataIndex].m_PlayerID);
                }
                m_PlayersData[PlayersDataIndex].m_PlayerAnimator.speed = 0.05f;
            }
            // WaitForSeconds follows Time.timeScale and not animator speed, so the window lasts
            // m_QTEDuration seconds even while the animations are slowed.
            m_SlowMotionRoutine = StartCoroutine(StopSlowMotionAfterTimer());
        }
    }

    /// <summary>
    /// When the window runs out, no player can hit any more and normal speeds return.
    /// ActivateMissFeedback is called with false only for players whose early miss was not already
    /// shown.
    /// </summary>
    private IEnumerator StopSlowMotionAfterTimer()
    {
        yield return new WaitForSeconds(m_QTEDuration);
        for (int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++PlayersDataIndex)
        {
            if (m_PlayersData[PlayersDataIndex].m_CanShowMissFX)
                m_BossWindow.ActivateMissFeedback(m_PlayersData[PlayersDataIndex].m_PlayerID, false);
            m_PlayersData[PlayersDataIndex].m_CanHitTrigger = false;
        }
        m_BossWindow.ChangeTriggerSaturation(true, false);
        m_BossAnimator.speed = 1.0f;
        m_CameraAnimator.speed = 1.0f;
        for (int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++PlayersDataIndex)
        {
            m_PlayersData[PlayersDataIndex].m_PlayerAnimator.speed = 1f;
        }
    }

    /// <summary>
    /// Ends slow motion early once no reflex trigger is open, and cancels the timer so that it
    /// cannot later clear m_CanHitTrigger or restore speeds a second time.
    /// </summary>
    private void StopSlowMotion()
    {
        if(m_SlowMotionRoutine != null)
            StopCoroutine(m_SlowMotionRoutine);
        m_BossWindow.DesactivateTriggers();
        m_BossAnimator.speed = 1.0f;
        m_CameraAnimator.speed = 1.0f;
        for (int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++PlayersDataIndex)
        {
            m_PlayersData[PlayersDataIndex].m_PlayerAnimator.speed = 1f;
        }
    }

    // Callback
    public void AttackAnimDone()
    {
        // One success from any player during this attack plays the hit branch for everyone.
        if(m_ReflexHit)
        {
            CameraController.Instance.ShakeCameraBoss();
            m_Boss.SpawnQTEHitFX();
            SetTriggers(BOSS_ATTACK_HIT);
            if(!m_SuccessSFXPlayed)
            {
                AudioManager.Instance.Play(AudioID_Global.bossfight_attack_success);
                m_SuccessSFXPlayed = true;
            }
        }
        else
        {
            m_BossWindow.FailFX();
            SetTriggers(BOSS_ATTACK_MISS);
            if(!m_FailSFXPlayed)
            {
                AudioManager.Instance.Play(AudioID_Global.bossfight_attack_fail);
                m_FailSFXPlayed = true;
            }
        }
    }

    // Callback
    public void AttackAnimResultDone()
    {
        // Reached from the animation result or straight from OnAttackEnter when the attack is
        // skipped. It lets everyone hit again, shows alive players hidden by SetPlayerMesh, and
        // resets the rumble step count so the next rumble picks a new trigger.
        m_BossWindow.DesactivateTriggers();
        m_BossWindow.SpeedFXToggle(false);
        for(int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++ PlayersDataIndex)
        {
            GetPlayerData(m_PlayersData[PlayersDataIndex].m_PlayerID).m_CanHitTrigger = true;
        }

        for (int index = 0; index < GameplayManager.Instance.Players.Count; index++)
        {
            if (!GameplayManager.Instance.Players[index].Character.IsDeadOrDying)
            {
                for (int MRIndex = 0; MRIndex < GameplayManager.Instance.Players[index].Character.MeshRenderer.Length; MRIndex++)
                {
                    GameplayManager.Instance.Players[index].Character.MeshRenderer[MRIndex].enabled = true;
                }
            }
        }
        
        m_RumbleIndex = 0;
        SetRumbleIndex(0);
        StartCoroutine(SetNewState());
    }

    public void ResetReflexTrigger(int i_ID)
    {
        // GetPlayerData returns null for an id that is not in the fight, and both lines then
        // throw.
        ArcadeManager.Instance.ClearPlayerLight((PlayerID)GetPlayerData(i_ID).m_PlayerID);
        GetPlayerData(i_ID).m_ReflexTriggerActive = false;
    }

    public void OnActivateReflexTrigger(int i_ID)
    {
        ArcadeManager.Instance.OpenPlayerLight((PlayerID)GetPlayerData(i_ID).m_PlayerID, false);
        GetPlayerData(i_ID).m_ReflexTriggerActive = true;
    }

    public void ReflexHit(int i_Index)
    {
        // A player who pressed at a wrong moment stays locked out until the flag is set again in
        // OnAttackEnter, OnIntroEnter or AttackAnimResultDone.
        if(!GetPlayerData(i_Index).m_CanHitTrigger)
            return;

        // Pressing while the prompt is open scores, damages the boss and closes that player's
        // prompt.
        if (GetPlayerData(i_Index).m_ReflexTriggerActive)
        {
            AddToScore(GetPlayerData(i_Index).m_PlayerID, m_PayoutPerPress);
            AudioManager.Instance.Play(AudioID_Global.vo_vulture_attacked);

            m_Boss.Hit(m_QTEDamage);

            // The casts to float avoid integer division, which would give 0. For example, Life 45
            // of m_BossLife 50 gives 0.9.
            float lifeRatio = (float)m_Boss.Life / (float)m_BossLife;
            m_BossWindow.UpdateLife(lifeRatio, true);
            m_ReflexHit = true;
            m_BossWindow.SuccessFX(GetPlayerData(i_Index).m_PlayerID == 0);

            ResetReflexTrigger(i_Index);
            ArcadeManager.Instance.ClearPlayerLight((PlayerID)GetPlayerData(i_Index).m_PlayerID);

            m_BossWindow.DesactivateSingleTriggers(GetPlayerData(i_Index).m_PlayerID == 0);

            // Slow motion ends only when no player has an open prompt. With two flagged players,
            // the first hit leaves it running.
            bool All_False = true;
            for (int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++PlayersDataIndex)
            {
                if (m_PlayersData[PlayersDataIndex].m_ReflexTriggerActive)
                {
                    All_False = false;
                }
            }

            if (All_False)
            {
                StopSlowMotion();
            }
        }
        else
        {
            // Pressing before StartSlowMotion has opened the prompt loses this attack for the
            // player; StartSlowMotion then shows the miss.
            GetPlayerData(i_Index).m_CanHitTrigger = false;
        }
    }

    /// <summary>
    /// Callbacks are stored in each player's PlayersData.m_OnReflexHit, so registering needs that
    /// player to be in the current fight.
    /// </summary>
    public delegate void OnReflexHit();

    public void RegisterHitCallback(OnReflexHit i_Callback, int i_ID)
    {
        GetPlayerData(i_ID).m_OnReflexHit += i_Callback;
    }

    public void UnregisterHitCallback(OnReflexHit i_Callback, int i_ID)
    {
        GetPlayerData(i_ID).m_OnReflexHit -= i_Callback;
    }

    // Callback
    private void OnConfrontationEnter()
    {
        // Reached when the sequence runs out or its next entry needs a higher difficulty than the
        // current one.
        m_BossWindow.ChangeTriggerSaturation(false, true);
        SetTriggers(BOSS_CONFRONTINTRO);
        m_BossAnchorAnimator.SetTrigger(BOSS_CONFRONTINTRO);
    }

    // Callback
    public void ConfrontationIntroAnimDone()
    {
        // Moves the intro into the timed beatdown.
        m_StateMachine.SetState((int)BossState.ConfrontationAttack);
    }

    private void OnConfrontationAttackEnter()
    {
        m_BossWindow.ActivateBossTriggers();
        // Arms the beatdown countdown and opens the light of every player in the fight.
        m_StunTimer = m_ConfrontationDuration;

        for(int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++ PlayersDataIndex)
        {
            ArcadeManager.Instance.OpenPlayerLight((PlayerID)m_PlayersData[PlayersDataIndex].m_PlayerID, true);
        }
    }

    /// <summary>
    /// Runs every frame: the timer counts down in seconds, while the speed decay is 0.01 per frame
    /// and therefore depends on frame rate.
    /// </summary>
    private void OnConfrontationAttackUpdate()
    {
        m_StunTimer -= Time.deltaTime;

        ChangeAnimatorSpeed(false);

        // Timer Out
        if (m_StunTimer <= 0.0f || CurrentBossHealth() <= 0)
        {
            m_Boss.SpawnFinishFX();

            for (int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++PlayersDataIndex)
            {
                ArcadeManager.Instance.ClearPlayerLight((PlayerID)m_PlayersData[PlayersDataIndex].m_PlayerID);
            }
            m_StateMachine.SetState((int)BossState.Finale);
        }
    }
    
    private void SmashHit(int i_Index)
    {
        // Presses after the boss has reached zero health do nothing until the next frame's update
        // ends the beatdown.
        if (CurrentBossHealth() > 0)
        {
            PlayersData Data = GetPlayerData(i_Index);
            // God mode and OnButtonPressed can both reach this, so the player lookup is checked
            // for null before scoring.
            if(Data != null)
                AddToScore(Data.m_PlayerID, m_PayoutPerPressBeatdown);

            m_Boss.SpawnSmashHitFX();

            m_Boss.Hit(m_ConfrontationDamage);

            float lifeRatio = (float)m_Boss.Life / (float)m_BossLife;
            m_BossWindow.UpdateLife(lifeRatio, false);

            ChangeAnimatorSpeed(true);
            // Random.value lies in [0,1], giving each of the two impact sounds half the chance.
            if (UnityEngine.Random.value < 0.5f)
            {
                AudioManager.Instance.Play(AudioID_Global.bossfight_punch_impact);
            }
            else
            {
                AudioManager.Instance.Play(AudioID_Global.bossfight_kick_impact);
            }
        }
    }

    // Animator Speed
    private void ChangeAnimatorSpeed(bool i_Faster)
    {
        // The camera animator is left out, so only the boss and player animators speed up or slow
        // down.
        if (i_Faster)
        {
            m_BossAnimator.speed = Mathf.Clamp(m_BossAnimator.speed + 0.1f, MIN_ANIMATOR_SPEED, MAX_ANIMATOR_SPEED);
            for(int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++PlayersDataIndex)
            {
                m_PlayersData[PlayersDataIndex].m_PlayerAnimator.speed = Mathf.Clamp(m_PlayersData[PlayersDataIndex].m_PlayerAnimator.speed + 0.1f, MIN_ANIMATOR_SPEED, MAX_ANIMATOR_SPEED);
            }
        }
        else
        {
            m_BossAnimator.speed = Mathf.Clamp(m_BossAnimator.speed - 0.01f, MIN_ANIMATOR_SPEED, MAX_ANIMATOR_SPEED);
            for(int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++PlayersDataIndex)
            {
                m_PlayersData[PlayersDataIndex].m_PlayerAnimator.speed = Mathf.Clamp(m_PlayersData[PlayersDataIndex].m_PlayerAnimator.speed - 0.01f, MIN_ANIMATOR_SPEED, MAX_ANIMATOR_SPEED);
            }
        }
    }

    private void ResetAnimatorSpeed()
    {
        // Restores all animators, the camera included, to normal speed before the finale
        // animations start.
        m_BossAnimator.speed = 1.0f;
        m_CameraAnimator.speed = 1.0f;
        for(int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++PlayersDataIndex)
        {
            m_PlayersData[PlayersDataIndex].m_PlayerAnimator.speed = 1.0f;
        }
    }

    // Callback
    public void ConfrontationFeedbackCameraAnimDone()
    {
        // Each feedback loop starts itself again only while the beatdown is still going; the
        // camera, player and boss loops run on their own.
        if (m_StunTimer > 0f && CurrentBossHealth() > 0)
        {
            StartCoroutine(BeatEmCameraAnim());
        }
    }
    public void ConfrontationFeedbackPlayerAnimDone()
    {
        if (m_StunTimer > 0f && CurrentBossHealth() > 0)
        {
            StartCoroutine(BeatEmPlayerAnim());
        }
    }
    public void ConfrontationFeedbackBossAnimDone()
    {
        if (m_StunTimer > 0f && CurrentBossHealth() > 0)
        {
            StartCoroutine(BeatEmBossAnim());
        }
    }

    private IEnumerator BeatEmCameraAnim()
    {
        // The delay comes from the first player's data; StartFight sets every player's delay to
        // 0.5. The condition is checked again after the wait because the beatdown may have ended
        // in the meantime.
        yield return new WaitForSeconds(m_PlayersData[0].m_DelayBetweenSmash);

        if (m_StunTimer > 0f && CurrentBossHealth() > 0)
        {
            m_CameraAnimator.SetTrigger(BOSS_CHANGEFEEDBACK);
        }
    }
    private IEnumerator BeatEmPlayerAnim()
    {
        // Same delay and check as the camera loop, then every player animator gets the trigger.
        yield return new WaitForSeconds(m_PlayersData[0].m_DelayBetweenSmash);

        if (m_StunTimer > 0f && CurrentBossHealth() > 0)
        {
            for(int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++ PlayersDataIndex)
            {
                m_PlayersData[PlayersDataIndex].m_PlayerAnimator.SetTrigger(BOSS_CHANGEFEEDBACK);
            }
        }
    }
    private IEnumerator BeatEmBossAnim()
    {
        // Same delay and check, for the boss animator.
        yield return new WaitForSeconds(m_PlayersData[0].m_DelayBetweenSmash);

        if (m_StunTimer > 0f && CurrentBossHealth() > 0)
        {
            m_BossAnimator.SetTrigger(BOSS_CHANGEFEEDBACK);
        }
    }



    private void OnFinaleEnter()
    {
        // The intro gun stays on the anchor through the whole fight and is returned to the pool
        // here.
        Singleton<PoolManager>.Instance.PoolObject(m_GunIntro);

        ResetAnimatorSpeed();
        m_BossWindow.DesactivateTriggers();
        m_BossAnchorAnimator.SetTrigger("OUTRO");

		// Health left at this point means the timer ran out: alive players are marked as not
		// having beaten the boss and the boss escapes.
		if (CurrentBossHealth() > 0)
        {
            for(int index = 0; index < LevelManager.Instance.Characters.Count; index++)
            {
                if(!LevelManager.Instance.Characters[index].IsDeadOrDying)
                {
                    ScoreManager.Instance.GetPlayerScoreInfos(LevelManager.Instance.Characters[index].m_CharacterId).m_HasBeatBoss = false;
                    LevelManager.Instance.Characters[index].PlayerDeathType = Character.DeathType.BossFail;
                }
            }

            SetTriggers(BOSS_ESCAPE);
            AudioManager.Instance.Play(AudioID_Global.vo_vulture_flee);
        }
        else
        {
            // Win branch: alive players are marked as winners and the finale web is placed on the
            // anchor.
            m_BossWindow.BossBeatenFX();

            for(int index = 0; index < LevelManager.Instance.Characters.Count; index++)
            {
                if(!LevelManager.Instance.Characters[index].IsDeadOrDying)
                {
                    ScoreManager.Instance.GetPlayerScoreInfos(LevelManager.Instance.Characters[index].m_CharacterId).m_HasBeatBoss = true;
                    LevelManager.Instance.Characters[index].PlayerDeathType = Character.DeathType.BossWin;
                }
            }

            m_Web = Singleton<PoolManager>.Instance.GetObjectForType(PoolObjectType.WebBoss.ToString(), Vector3.zero, Quaternion.identity);
            m_Web.transform.SetParent(m_BossAnchor.transform, false);
            AudioManager.Instance.Play(AudioID_Global.vo_sm_swinglaunch_vulture);

            SetTriggers(BOSS_FINALE);
        }
    }
    
    // Callback
    public void FinaleAnimDone()
    {
        // m_Web is only set by a win, so an escape skips this.
        if (m_Web != null)
        {
            Singleton<PoolManager>.Instance.PoolObject(m_Web);
        }

        CameraController.Instance.SetAnchor(null);
        
        // Both anchors go back to the pool; the camera was detached from its anchor first.
        Singleton<PoolManager>.Instance.PoolObject(m_BossAnchor.gameObject);
        Singleton<PoolManager>.Instance.PoolObject(m_BossPreFightAnchor.gameObject);

        // The result is read again from health here, which agrees with the branch taken in
        // OnFinaleEnter.
        BossFightEnded(CurrentBossHealth() <= 0);
    }

    public void StartPreBoss()
    {
        // Calls made while already in the pre-fight are ignored, so the boss is not created twice;
        // any other state, mid-fight included, starts Initiation again.
        switch((BossState)m_StateMachine.CurrentState)
        {
        case BossState.Initiation:
        case BossState.ReflexThrowing:
            {
                break;
            }
        default:
            {
                m_StateMachine.SetState((int)BossState.Initiation);
                break;
            }
        }
    }

    // Start/End Boss Management
    public BossFightWindow StartFight()
    {
        // Looked up once and then cached for every later fight.
        if(m_CameraAnimator == null)
        {
            m_CameraAnimator = m_GameCamera.GetComponentInParent<Animator>();
        }

        m_CameraAnimator.ResetTrigger("None");
        for(int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++ PlayersDataIndex)
        {
            m_PlayersData[PlayersDataIndex].m_DelayBetweenSmash = 0.5f;
        }
        // LevelManager places the characters for the camera animation before Reposition moves them
        // onto the anchor slots.
        LevelManager.Instance.SetCharacterPosForCamAnim();

        m_Success = false;

        // The fight anchor sits at z 8, the same depth as the pre-fight holder placed by
        // CreateBoss.
        m_BossAnchor = Singleton<PoolManager>.Instance.GetObjectForType(PoolObjectType.BossSceneAnchor.ToString(), false).GetComponent<BossSceneAnchor>();
        m_BossAnchorAnimator = m_BossAnchor.GetComponentInChildren<Animator>();

        m_BossAnchor.transform.position = new Vector3(0.0f, 0.0f, 8.0f);

        // One sequence is chosen per fight from the entry returned by Random(), and reading
        // restarts at its first step.
        m_SequenceInfos = m_BossSequence.m_BossSequenceInfos.Random().m_SequenceInfos;
        m_SequenceIndex = 0;

        // Only players alive now get data, so a dead player's presses reach no handler for this
        // fight.
        m_PlayersData.Clear();
        for(int index = 0; index < GameplayManager.Instance.Players.Count; index++)
        {
            if(!GameplayManager.Instance.Players[index].Character.IsDeadOrDying)
            {
                m_PlayersData.Add(new PlayersData((int)GameplayManager.Instance.Players[index].Character.m_CharacterId, GameplayManager.Instance.Players[index].Character.GetComponentInChildren<Animator>()));
            }
        }

        // Reposition runs after a short delay, while the window is loading.
        StartCoroutine(Reposition());
        SetSpidermanSideFloat();

        // The returned window may not be set up yet; the state moves to Intro only when
        // OnBossWindowLoaded runs.
        WindowManager.Instance.AddWindow(WindowID.ID.BossFightWindow, OnBossWindowLoaded);

        return (BossFightWindow)WindowManager.Instance.GetWindow(WindowID.ID.BossFightWindow);
    }

    private IEnumerator Reposition()
    {
        // Waits 0.05 seconds, then moves the boss, the alive players and the camera onto the
        // anchor's slots.
        yield return new WaitForSeconds(0.05f);

        //Boss
        m_Boss.transform.SetParent(m_BossAnchor.m_Boss);
        m_Boss.transform.localPosition = Vector3.zero;
        m_Boss.transform.localRotation = Quaternion.identity;

        // Player 1
        if (!GameplayManager.Instance.Players[0].Character.IsDeadOrDying)
        {
            // Players are placed by their position in the Players list: index 0 on the first slot
            // and index 1 on the second.
            GameplayManager.Instance.Players[0].Character.transform.SetParent(m_BossAnchor.m_SP1, false);
            GameplayManager.Instance.Players[0].Character.transform.localPosition = Vector3.zero;
        }

        // Player 2
        if (GameplayManager.Instance.Players.Count > 1 && !GameplayManager.Instance.Players[1].Character.IsDeadOrDying)
        {
            GameplayManager.Instance.Players[1].Character.transform.SetParent(m_BossAnchor.m_SP2, false);
            GameplayManager.Instance.Players[1].Character.transform.localPosition = Vector3.zero;
        }

        // Camera
        m_CameraAnimator.transform.SetParent(m_BossAnchor.m_Camera, false);
        m_CameraAnimator.transform.localPosition = Vector3.zero;
    }

    public void Reset()
    {
        // Clears the win count and returns the pre-fight holder to the pool if one exists.
        m_NbOfBossDefeated = 0;
        if (m_BossPreFightAnchor != null)
            Singleton<PoolManager>.Instance.PoolObject(m_BossPreFightAnchor.gameObject);
    }

    // Boss Setup
    private void CreateBoss()
    {
        // Boss
        m_BossPreFightAnchor = Singleton<PoolManager>.Instance.GetObjectForType(PoolObjectType.BossHolder.ToString(), new Vector3(0.0f, 3.0f, 8.0f), Quaternion.identity, false).GetComponent<BossPreFightAnchor>();
        // The boss becomes a child of the holder's anchor at local zero, and its animator is
        // cached for every later trigger and speed change.
        m_Boss = Singleton<PoolManager>.Instance.GetObjectForType(PoolObjectType.Boss.ToString(), false).GetComponent<Boss>();
        
        m_Boss.transform.SetParent(m_BossPreFightAnchor.m_Anchor);
        m_Boss.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        m_Boss.transform.localRotation = Quaternion.identity;
        m_Boss.Setup();
        m_BossAnimator = m_Boss.GetComponentInChildren<Animator>();
    }

    private void SetupValues()
    {
        // One alive player selects the single-player values, for example m_BossLifeSingle for
        // life; any other count selects the multi values.
        m_BossLife = GameplayManager.Instance.AlivePlayerAmount() == 1 ? m_BossTweaks.m_BossLifeSingle : m_BossTweaks.m_BossLifeMulti;
        m_ConfrontationDamage = GameplayManager.Instance.AlivePlayerAmount() == 1 ? m_BossTweaks.m_ConfrontationDamageSingle : m_BossTweaks.m_ConfrontationDamageMulti;
        m_ConfrontationDuration = GameplayManager.Instance.AlivePlayerAmount() == 1 ? m_BossTweaks.m_ConfrontationDurationSingle : m_BossTweaks.m_ConfrontationDurationMulti;
        m_QTEDamage = GameplayManager.Instance.AlivePlayerAmount() == 1 ? m_BossTweaks.m_QTEDamageSingle : m_BossTweaks.m_QTEDamageMulti;
        m_PayoutPerPress = m_BossTweaks.m_PayoutPerPressQTE;
        m_PayoutPerPressBeatdown = m_BossTweaks.m_PayoutPerPressBeatdown;
        m_QTEDuration = m_BossTweaks.m_QTEDuration;
        m_AttackDelay = m_BossTweaks.m_AttackDelay;

        // The boss's life is set from the same value used as the life bar divisor, so the bar
        // starts full.
        m_Boss.SetupLife(m_BossLife);
    }

    private IEnumerator SetNewState()
    {
        // Waiting until the end of the frame lets the state change happen after the calling
        // callback has returned.
        yield return new WaitForEndOfFrame();

        // A step runs only if entries remain and the current difficulty reaches its minimum. The
        // first entry that fails ends the sequence, even when later entries would pass.
        if (m_SequenceIndex < m_SequenceInfos.Count && DifficultyManager.Instance.CurrentDifficulty >= m_SequenceInfos[m_SequenceIndex].m_MinDifficultyValue)
        {
            switch (m_SequenceInfos[m_SequenceIndex].m_Step)
            {
                case BossSequenceInfo.BossSteps.Rumble :
                {
                    // A rumble pick lasts for as many steps as m_BossRumbleTriggerIndexCount
                    // allows for it, counting from index 0. For example, a count of 3 plays index
                    // 0, 1 and 2 before a new trigger is chosen. Resetting m_RumbleIndex to 0
                    // elsewhere always forces a new pick.
                    // m_CurrentRumbleIndex indexes the shrinking m_BossRumbleTriggerToUse list;
                    // the count of the trigger it picked is found by its place in the full list.
                    if(m_RumbleIndex == 0 || m_RumbleIndex >= m_BossRumbleTriggerIndexCount[m_BossRumbleTrigger.IndexOf(m_BossRumbleTriggerToUse[m_CurrentRumbleIndex])])
                    {
                        // Starts a new pick. The m_RumbleIndex == 0 test is checked first, which
                        // keeps m_CurrentRumbleIndex from being used after a QTE step has shrunk
                        // the pool, because the attack path always resets m_RumbleIndex to 0.
                        m_RumbleIndex = 0;
                        m_CurrentRumbleIndex = UnityEngine.Random.Range(0, m_BossRumbleTriggerToUse.Count);
                        m_RumbleToRemove = m_BossRumbleTriggerToUse[m_CurrentRumbleIndex];
                    }
                    // For example, a rumble with count 3 plays steps 0, 1 and 2 over three rumble
                    // entries; a fourth entry in a row picks a new rumble.
                    SetRumbleIndex(m_RumbleIndex);
                    SetTriggers(m_BossRumbleTriggerToUse[m_CurrentRumbleIndex]);
                    m_RumbleIndex++;
                    m_StateMachine.ForceSetState((int)BossState.Rumble);
                    break;
                }
                case BossSequenceInfo.BossSteps.QTE: 
                {
                    // The rumble just played leaves the pool only once a QTE follows it, and the
                    // pool is refilled once it is empty.
                    if (m_BossRumbleTriggerToUse.Contains(m_RumbleToRemove))
                    {
                        m_BossRumbleTriggerToUse.Remove(m_RumbleToRemove);

                        if(m_BossRumbleTriggerToUse.Count == 0)
                            ResetRumbleTrigger();
                    }

                    m_StateMachine.ForceSetState((int)BossState.Attack);
                    break;
                }
            }

            // Advances past the step just run; CanDoQTE and the later attack code read the entry
            // before this index.
            m_SequenceIndex++;
        }
        else
        {
            // The sequence is over, so the fight moves on to the beatdown.
            m_StateMachine.SetState((int)BossState.Confrontation);
        }
    }

    private void SetRumbleIndex(int i_Index)
    {
        // The float goes to all animators so they play the same rumble step.
        m_CameraAnimator.SetFloat(BOSS_RUMBLE_INDEX, i_Index);
        m_BossAnimator.SetFloat(BOSS_RUMBLE_INDEX, i_Index);
        for(int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++PlayersDataIndex)
        {
            m_PlayersData[PlayersDataIndex].m_PlayerAnimator.SetFloat(BOSS_RUMBLE_INDEX, i_Index);
        }
    }

    private void SetTriggers(string i_String)
    {
        m_CameraAnimator.SetTrigger(i_String);
        m_BossAnimator.SetTrigger(i_String);
        for(int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++PlayersDataIndex)
        {
            m_PlayersData[PlayersDataIndex].m_PlayerAnimator.SetTrigger(i_String);
        }
    }

    private void ResetTriggers(string i_String)
    {
        m_CameraAnimator.ResetTrigger(i_String);
        m_BossAnimator.ResetTrigger(i_String);
        for(int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++PlayersDataIndex)
        {
            m_PlayersData[PlayersDataIndex].m_PlayerAnimator.ResetTrigger(i_String);
        }
    }

    private void SetVariationFloat()
    {
        // Range with int bounds excludes 21, giving values 0 to 20.
        int Rnd = UnityEngine.Random.Range(0, 21);
        m_CameraAnimator.SetFloat("Variation", Rnd);
        m_BossAnimator.SetFloat("Variation", Rnd);
        for(int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++PlayersDataIndex)
        {
            m_PlayersData[PlayersDataIndex].m_PlayerAnimator.SetFloat("Variation", Rnd);
        }
    }

    private void SetSpidermanSideFloat()
    {
        // A single player always gets 1. With two players, id 0 gets -1 and the other player gets
        // 1.
        if(m_PlayersData.Count == 1)
        {
            m_PlayersData[0].m_PlayerAnimator.SetFloat("SpidermanSide", 1f);
        }
        else
        {
            for(int PlayersDataIndex = 0; PlayersDataIndex < m_PlayersData.Count; ++PlayersDataIndex)
            {
                if(m_PlayersData[PlayersDataIndex].m_PlayerID == 0)
                {
                    m_PlayersData[PlayersDataIndex].m_PlayerAnimator.SetFloat("SpidermanSide", -1f);
                }
                else
                {
                    m_PlayersData[PlayersDataIndex].m_PlayerAnimator.SetFloat("SpidermanSide", 1f);
                }
            }
        }
    }

    public bool IsBossAlive()
    {
        // Reports alive when no boss has been created yet.
        if (m_Boss != null)
        {
            return m_Boss.Life > 0;
        }
        return true;
    }

    public void BossFightEnded(bool i_Success)
    {
        // Stores the outcome that BossFightCompleted uses for the count and the listeners.
        m_Success = i_Success;
        BossFightCompleted();
    }

    public void BossFightCompleted()
    {
        // The boss goes back to the pool and the result state is requested before listeners run,
        // so listeners see the fight already over.
        m_Boss.Pool();

        if (m_Success)
        {
            m_NbOfBossDefeated++;
        }

        GameplayManager.Instance.ChangeState(new ResultState());

        if (m_OnBossDefeated != null)
            m_OnBossDefeated.Invoke(m_Success);
    }
    
    public void RegisterOnBossDefeated(Action<bool> i_OnBossDefeated)
    {
        // Listeners are kept across fights until they unregister.
        m_OnBossDefeated += i_OnBossDefeated;
    }

    public void UnregisterOnBossDefeated(Action<bool> i_OnBossDefeated)
    {
        m_OnBossDefeated -= i_OnBossDefeated;
    }

    public void OnButtonPressed(int i_ID)
    {
        PlayersData Data = GetPlayerData(i_ID);
        // Ignores players who are not in the fight or are marked not alive; presses in any other
        // state also do nothing.
        if(Data != null && Data.m_PlayerAlive)
        {
            switch((BossState)m_StateMachine.CurrentState)
            {
                case BossState.Attack:
                case BossState.Rumble :
                    ReflexHit(i_ID);
                    break;
                case BossState.ConfrontationAttack :
                    SmashHit(i_ID);
                    break;
            }
        }
    }

    // Callback
    private bool OnBossWindowLoaded()
    {
        // Sets up the window before Intro starts, because OnIntroEnter uses it at once.
        m_BossWindow = (BossFightWindow)WindowManager.Instance.GetWindow(WindowID.ID.BossFightWindow);
        m_BossWindow.Setup();
        m_StateMachine.SetState((int)BossState.Intro);
        return true;
    }

    private void OnNextBossTweaks(DifficultyInfos.BossTweaks i_NewBossTweaks)
    {
        // The passed tweaks are not used; the assets are loaded again from Resources and blended
        // by the current difficulty.
        SetupInfos();
    }

    // Callback
    public void IntroMissile()
    {
        m_Boss.SpawnIntroMissile();
    }

    private void AddToScore(int i_ID, float i_Score)
    {
        // The player id is cast to PlayerID, so the ids stored in PlayersData are assumed to match
        // that enum.
        ScoreManager.Instance.AddToScore((PlayerID)i_ID, i_Score, true, true);
    }

    /// <summary>
    /// Links a boss name to a localization key; SetSelectedBoss matches the name and
    /// GetLocalizedBossName looks up the key.
    /// </summary>
    [System.Serializable]
    public class BossInfo
    {
        [Enum(typeof(BossName))]
        public string m_BossName;
        [Enum(typeof(LocID), true, "id_")]
        public string m_LocalizedName;
    }



    /// <summary>
    /// Per-player fight state, created in StartFight only for alive players. m_CanHitTrigger allows
    /// a press to count, and m_ReflexTriggerActive marks an open prompt.
    /// </summary>
    public class PlayersData
    {
        public Animator              m_PlayerAnimator                                  = null;

        public bool                  m_ReflexTriggerActive                             = false;
        public bool                  m_CanHitTrigger                                   = false;
        public bool                  m_PlayerAlive                                     = true;
        public bool                  m_CanShowMissFX                                   = false;
        /// <summary>
        /// The -1 default is always replaced by the constructor.
        /// </summary>
        public int                   m_PlayerID                                        = -1;
        public int                   m_ReflexTotalMiss                                 = 0;
        public float                 m_ReflexTimer                                     = 0.0f;
        public float                 m_DelayBetweenSmash                               = 0.5f;
        public OnReflexHit           m_OnReflexHit                                     = null;

        public PlayersData(int i_ID, Animator i_Animator)
        {
            m_ReflexTriggerActive = false;
            m_CanHitTrigger = false;
            m_PlayerID = i_ID;
            m_ReflexTotalMiss = 0;
            m_PlayerAlive = true;
            m_PlayerAnimator = i_Animator;
        }

        public void Reset()
        {
            // Clears only the hit state; the id, animator and smash delay are kept.
            m_ReflexTriggerActive = false;
            m_CanHitTrigger = false;
            m_ReflexTotalMiss = 0;
        }
    }
}
