using System;
using System.Collections.Generic;
using DRAVATRO;
using UnityEngine;

/// <summary>
/// The hero one player drives. The world scrolls toward -z and the hero stays in the character
/// container: it moves only across lanes, up and down. It queues the obstacles of its path, shows
/// their ghosts, opens the tap window while its collider is inside a ghost's trigger capsule,
/// performs the obstacle's action through CharacterAnimator and dies on a missed ghost.
/// </summary>
public class Character : MonoBehaviour
{
    public delegate void CharacterAction();

    public enum DeathType
    {
        None,
        Enemy,
        Fall,
        BossFail,
        BossWin
    }

    #region Members: Constants
    private const string TUTORIAL_TRIGGER = "Tutorial";
    private const string LANE_FLOAT = "Lane";
    private const string SIDE_FLOAT = "SpidermanSide";
    private const string DEATH_VARIATION_FLOAT = "DeathVariation";
    private const string WEB_OUT_TRIGGER = "OUT";
    /// <summary>
    /// A ghost counts as passed once its far edge is this far behind the character.
    /// </summary>
    private const float PASSED_GHOST_MARGIN = 2.0f;
    private const float MINIMUM_LENGTH = 0.01f;
    #endregion

    #region Members: Public
    public PlayerID m_CharacterId;
    public PlayerID m_PathId;
    public CharacterAnimator m_Animator;
    public Renderer[] MeshRenderer = new Renderer[0];
    public List<Obstacle> m_Obstacles = new List<Obstacle>();
    public Transform m_HoverStatsTarget;
    public Transform m_SpiderSenseTarget;
    public int m_Tap;
    public bool m_TutorialDone;
    public float m_XPositionBeforeCutscene;
    public bool m_CancelBossAttackSlowMotionRequested;
    #endregion

    #region Members: Inspector
    [SerializeField] private Transform m_LeftHand;
    [SerializeField] private Transform m_RightHand;
    [SerializeField] private GameObject m_Wings;
    [SerializeField] private GameObject m_Projector;
    /// <summary>
    /// Distance on x between two lanes; the centre lane is at x 0.
    /// </summary>
    [SerializeField] private float m_LaneWidth = 2.5f;
    /// <summary>
    /// Time between the fatal miss (dying) and the final death.
    /// </summary>
    [SerializeField] private float m_DeathDuration = 1.5f;
    /// <summary>
    /// Score of a tap, indexed like the difficulty's accuracy ratios (worst to best).
    /// </summary>
    [SerializeField] private float[] m_ScorePerAccuracy = new float[] { 1.0f, 2.0f, 3.0f, 4.0f, 5.0f };
    #endregion

    #region Members: Private
    private Collider m_Collider;
    private Action<Character> m_OnDeath;
    private Ghost m_ReadyGhost;
    private LevelManager.eLane m_Lane = LevelManager.eLane.CENTER_LANE;

    private bool m_IsDying;
    private bool m_IsDead;
    private float m_DeathTimeLeft;
    private float m_StumbleTimeLeft;

    private bool m_InCutscene;
    private int m_CutsceneFrames;
    private float m_HeightAfterCutscene;

    private bool m_TutorialCheckInput;
    private bool m_TutorialPressed;
    private bool m_TutorialTooSoon;
    private bool m_TutorialFailed;
    private bool m_TutorialRetried;

    // Planar move (lane change, move, roll), in seconds.
    private Vector2 m_MoveDelta;
    private float m_MoveTime;
    private float m_MoveDuration;
    // Jump, slide and slope, in track units scrolled.
    private float m_JumpLength;
    private float m_JumpTravel;
    private float m_JumpHeight;
    private float m_JumpRise;
    private float m_SlideLeft;
    private float m_SlopeLength;
    private float m_SlopeTravel;
    private float m_SlopeRise;
    private bool m_SlopeEased;
    // Web swing: a point that scrolls with the world, the hero hangs below it.
    private Transform m_SwingAnchor;
    private float m_SwingRadius;
    private float m_SwingStartDz;
    private bool m_InWebswing;
    private float m_ScrollSpeedBeforeWebswing;
    private readonly List<Web> m_Webs = new List<Web>();
    #endregion

    #region Properties
    public Obstacle NextObstacle { get { return m_Obstacles.Count > 0 ? m_Obstacles[0] : null; } }
    public CharacterAction TriggerAction { get; set; }
    public CharacterActions.eCharacterActionType CurrentActionType { get; set; }
    public CharacterActions.eCharacterActionType PreviousActionType { get; set; }
    public Vector3 WebswingRotationAnchorPosition { get; set; }
    public Vector3 WebswingDropRotationAnchorPosition { get; set; }
    public DeathType PlayerDeathType { get; set; }
    public bool IsDead { get { return m_IsDead; } }
    public bool IsDeadOrDying { get { return m_IsDying || m_IsDead; } }
    public bool IsInCutscene { get { return m_InCutscene; } }
    /// <summary>
    /// True during a stumble; in the tutorial it stays true after a too-soon press so the retry
    /// popup can say so.
    /// </summary>
    public bool IsStumbling { get { return m_StumbleTimeLeft > 0.0f || m_TutorialTooSoon; } }
    public bool IsTutoFailed { get { return m_TutorialFailed; } }
    public bool IsControllable { get { return !IsDeadOrDying && !m_InCutscene && m_StumbleTimeLeft <= 0.0f; } }

    private int PathIndex { get { return (int)m_PathId; } }
    private float ColliderZ { get { return m_Collider != null ? m_Collider.bounds.center.z : transform.position.z; } }
    private float TrackZ
    {
        get
        {
            Transform l_Container = GameplayManager.Instance.m_CharacterContainer;
            return l_Container != null ? l_Container.position.z : transform.position.z;
        }
    }
    #endregion

    #region Mono
    private void Awake()
    {
        m_Collider = GetComponent<Collider>();

        if (m_Animator == null)
        {
            m_Animator = GetComponent<CharacterAnimator>();
            if (m_Animator == null)
            {
                m_Animator = gameObject.AddComponent<CharacterAnimator>();
            }
        }

        if (MeshRenderer == null || MeshRenderer.Length == 0)
        {
            MeshRenderer = GetComponentsInChildren<Renderer>(true);
        }

        if (m_HoverStatsTarget == null)
        {
            m_HoverStatsTarget = transform;
        }

        if (m_SpiderSenseTarget == null)
        {
            m_SpiderSenseTarget = transform;
        }
    }

    private void Start()
    {
        if (CameraController.Exists())
        {
            CameraController.Instance.RegisterEndAnimCallback(OnCameraAnimationEnded);
        }

        // A hero created for the tutorial starts the tutorial clip, whose events open and close
        // the tap window.
        if (GameplayManager.Instance.CurrentState is TutorialState)
        {
            m_TutorialDone = false;
            m_Animator.SetTrigger(TUTORIAL_TRIGGER);
        }
    }

    private void OnDestroy()
    {
        if (CameraController.Exists())
        {
            CameraController.Instance.UnregisterEndAnimCallback(OnCameraAnimationEnded);
        }
    }

    private void Update()
    {
        bool l_Paused = GameplayManager.Instance.IsPaused;
        float l_DeltaTime = l_Paused ? 0.0f : Time.deltaTime;

        // The death completes even while paused, so the end of the game is not held.
        if (m_IsDying && !m_IsDead && (m_DeathTimeLeft -= Time.deltaTime) <= 0.0f)
        {
            m_IsDead = true;
            m_Animator.DoFailAnim();
        }

        if (m_StumbleTimeLeft > 0.0f)
        {
            m_StumbleTimeLeft -= l_DeltaTime;
        }

        if (m_InCutscene)
        {
            // The cutscene ends with the camera animation; checked from the next frame on, since
            // the camera starts it right after the characters.
            if (m_CutsceneFrames++ > 0 && !CameraController.Instance.IsAnimationPlaying)
            {
                EndCutscene();
            }
            return;
        }

        if (!IsDeadOrDying)
        {
            UpdateMotion(GetTrackStep(l_Paused), l_DeltaTime);
        }
    }

    /// <summary>
    /// Entering this character's ghost opens the tap window. God mode and automatic ghosts then
    /// fire by themselves in Ghost.Update at the perfect accuracy.
    /// </summary>
    private void OnTriggerEnter(Collider i_Other)
    {
        Ghost l_Ghost = i_Other.GetComponent<Ghost>();
        if (l_Ghost == null || l_Ghost.GhostId != m_CharacterId || l_Ghost.IsTriggered || IsDeadOrDying)
        {
            return;
        }

        int l_Index = m_Obstacles.IndexOf(l_Ghost.Obstacle);
        if (l_Index < 0)
        {
            return;
        }

        // Earlier obstacles were passed without their ghost being reached.
        for (int i = 0; i < l_Index && !IsDeadOrDying; i++)
        {
            ResolvePassedObstacle(m_Obstacles[0]);
        }

        if (IsDeadOrDying)
        {
            return;
        }

        l_Ghost.CollidedCharacter = this;
        l_Ghost.CharacterCollider = m_Collider;
        if (l_Ghost.m_Collider != null)
        {
            l_Ghost.CollidingRadius = l_Ghost.m_Collider.radius;
        }
        l_Ghost.IsReady = true;
        m_ReadyGhost = l_Ghost;

        if (GameplayManager.Instance.m_GodMode || l_Ghost.IsAutomaticTrigger)
        {
            l_Ghost.DemoTapAccuracy = AccuracyCalculator.GetPerfectAccuracyRatio();
            l_Ghost.DemoEnterTrigger = true;
        }
        else
        {
            // The button lamp shows the tap window; Ghost.Reset clears it.
            ArcadeManager.Instance.OpenPlayerLight(m_CharacterId, false);
        }

        if (l_Ghost.Obstacle.m_BossAttackObstacle)
        {
            m_CancelBossAttackSlowMotionRequested = false;
            LevelManager.Instance.RequestApplyBossAttackSlowMotion();
        }
    }

    /// <summary>
    /// Leaving the ready ghost without a tap is a miss (or the automatic action).
    /// </summary>
    private void OnTriggerExit(Collider i_Other)
    {
        Ghost l_Ghost = i_Other.GetComponent<Ghost>();
        if (l_Ghost != null && l_Ghost == m_ReadyGhost && !l_Ghost.IsTriggered)
        {
            ResolvePassedObstacle(l_Ghost.Obstacle);
        }
    }
    #endregion

    #region Setup
    public void Init(PlayerID i_ID)
    {
        m_CharacterId = i_ID;
        m_PathId = i_ID;
    }

    /// <summary>
    /// Clears everything before the character is destroyed.
    /// </summary>
    public void Reset()
    {
        WebKill();
        ClearObstacles();
        StopMotions();
        TriggerAction = null;
        m_OnDeath = null;
        m_IsDying = false;
        m_IsDead = false;
        m_InCutscene = false;
        m_StumbleTimeLeft = 0.0f;
        PlayerDeathType = DeathType.None;
        m_Animator.Reset();
    }

    public void RegisterCallback(Action<Character> i_OnDeath)
    {
        m_OnDeath += i_OnDeath;
    }

    public void UnRegisterCallback(Action<Character> i_OnDeath)
    {
        m_OnDeath -= i_OnDeath;
    }

    /// <summary>
    /// Puts the character on its start lane for a new level: the obstacle queue and any motion
    /// are cleared.
    /// </summary>
    public void SetLane(LevelManager.eLane i_Lane)
    {
        ClearObstacles();
        StopMotions();
        m_Lane = i_Lane;

        Vector3 l_Position = transform.localPosition;
        transform.localPosition = new Vector3(GetLaneX(i_Lane), l_Position.y, l_Position.z);
    }

    public void SetCurrentLaneInAnimator()
    {
        m_Animator.SetFloat(LANE_FLOAT, (int)m_Lane);
    }

    /// <summary>
    /// A lone living hero is on side 1; with two, player One is on side -1 and the other on 1.
    /// </summary>
    public void SetSide()
    {
        int l_Alive = LevelManager.Instance.Characters.FindAll(i_Character => !i_Character.IsDeadOrDying).Count;
        m_Animator.SetFloat(SIDE_FLOAT, (l_Alive > 1 && m_CharacterId == PlayerID.One) ? -1.0f : 1.0f);
    }

    public void RefreshHoverStats(bool i_Snap)
    {
        HUDWindow l_Hud = WindowManager.Instance.GetWindow<HUDWindow>();
        if (i_Snap && l_Hud != null && !IsDeadOrDying)
        {
            l_Hud.SnapToCharacter(this);
        }
    }
    #endregion

    #region Obstacles and ghosts
    /// <summary>
    /// Appends the tile's obstacles that have an action on this character's path, in track order.
    /// </summary>
    public void AddObstacles(LevelTile i_Tile)
    {
        if (IsDeadOrDying)
        {
            return;
        }

        int l_Start = m_Obstacles.Count;
        foreach (Obstacle l_Obstacle in i_Tile.Obstacles)
        {
            if (l_Obstacle != null && l_Obstacle.m_CharacterActions[PathIndex] != CharacterActions.eCharacterActionType.NONE)
            {
                m_Obstacles.Add(l_Obstacle);
            }
        }

        Transform l_Tile = i_Tile.transform;
        m_Obstacles.Sort(l_Start, m_Obstacles.Count - l_Start, Comparer<Obstacle>.Create((i_A, i_B) =>
            Vector3.Dot(i_A.transform.position - l_Tile.position, l_Tile.forward).CompareTo(
            Vector3.Dot(i_B.transform.position - l_Tile.position, l_Tile.forward))));
    }

    /// <summary>
    /// Every frame: resolves the obstacles left behind, then shows the ghosts of the obstacles
    /// within the difficulty's obstacle distance (ShowGhost does nothing for a ghost already shown).
    /// The distance is a straight one: beyond a turn not yet taken, the track leaves the z axis.
    /// </summary>
    public void ShowNextGhosts()
    {
        if (IsDeadOrDying)
        {
            return;
        }

        float l_TrackZ = TrackZ;
        while (m_Obstacles.Count > 0 && !IsDeadOrDying)
        {
            Obstacle l_First = m_Obstacles[0];
            if (l_First == null)
            {
                m_Obstacles.RemoveAt(0);
                continue;
            }

            Ghost l_FirstGhost = l_First.GetGhostById(m_CharacterId);
            float l_FarEdge = (l_FirstGhost != null)
                ? l_FirstGhost.transform.position.z + (l_FirstGhost.m_Collider != null ? l_FirstGhost.m_Collider.radius : l_FirstGhost.CollidingRadius)
                : l_First.transform.position.z;
            if (l_FarEdge > l_TrackZ - PASSED_GHOST_MARGIN)
            {
                break;
            }

            ResolvePassedObstacle(l_First);
        }

        if (IsDeadOrDying)
        {
            return;
        }

        float l_ShowDistance = DifficultyManager.Instance.GetCurrentDifficultySetting().m_GlobalTweaks.m_ObstacleDistance;
        for (int i = 0; i < m_Obstacles.Count; i++)
        {
            Obstacle l_Obstacle = m_Obstacles[i];
            if (Vector3.Distance(l_Obstacle.transform.position, GameplayManager.Instance.m_CharacterContainer.position) > l_ShowDistance)
            {
                break;
            }

            // The ghost container is made in the obstacle's Start.
            if (l_Obstacle.m_GhostContainer == null || l_Obstacle.GetGhostById(m_CharacterId) != null)
            {
                continue;
            }

            l_Obstacle.ShowGhost(m_CharacterId, m_PathId);

            Ghost l_Ghost = l_Obstacle.GetGhostById(m_CharacterId);
            GhostRings l_Rings = (l_Ghost != null) ? GetRings(l_Ghost) : null;
            if (l_Rings != null)
            {
                l_Rings.Setup(l_Ghost.IsAutomaticTrigger, l_Ghost);
            }
        }
    }

    /// <summary>
    /// Hides the ghosts not yet reached so they are shown again, set up for the current state
    /// (after the other player's death). Boss attack ghosts are kept: showing one fires a shot.
    /// </summary>
    public void UpdateAllGhost()
    {
        foreach (Obstacle l_Obstacle in m_Obstacles)
        {
            Ghost l_Ghost = l_Obstacle.GetGhostById(m_CharacterId);
            if (l_Ghost != null && l_Ghost != m_ReadyGhost && !l_Obstacle.m_BossAttackObstacle)
            {
                l_Obstacle.HideGhost(m_CharacterId);
            }
        }

        ShowNextGhosts();
    }

    private void ClearObstacles()
    {
        foreach (Obstacle l_Obstacle in m_Obstacles)
        {
            if (l_Obstacle != null)
            {
                l_Obstacle.HideGhost(m_CharacterId);
            }
        }

        m_Obstacles.Clear();
        m_ReadyGhost = null;
    }

    private void PopObstacle(Obstacle i_Obstacle)
    {
        Ghost l_Ghost = i_Obstacle.GetGhostById(m_CharacterId);
        if (l_Ghost != null)
        {
            if (l_Ghost == m_ReadyGhost)
            {
                m_ReadyGhost = null;
            }

            GhostRings l_Rings = GetRings(l_Ghost);
            if (l_Rings != null)
            {
                l_Rings.Reset();
            }
        }

        m_Obstacles.Remove(i_Obstacle);
        i_Obstacle.HideGhost(m_CharacterId);
    }

    /// <summary>
    /// An obstacle left behind: god mode and automatic ones still get their action, a ghost
    /// passed during a cutscene is dropped, any other is a miss.
    /// </summary>
    private void ResolvePassedObstacle(Obstacle i_Obstacle)
    {
        Ghost l_Ghost = i_Obstacle.GetGhostById(m_CharacterId);

        if (GameplayManager.Instance.m_GodMode || i_Obstacle.TriggersAutomatically)
        {
            CharacterActions.eCharacterActionType l_Action = i_Obstacle.m_CharacterActions[PathIndex];
            // The swing anchors are computed from the ghost, so a swing needs one.
            if (i_Obstacle == NextObstacle && (l_Ghost != null || !IsWebswingAction(l_Action)))
            {
                TriggerAction = CharacterActions.PickCharacterAction(this, l_Action);
            }

            i_Obstacle.HandleCharacterAction(l_Action);
            Succeed(i_Obstacle, AccuracyCalculator.GetPerfectAccuracyRatio().m_Name, !i_Obstacle.TriggersAutomatically);
        }
        else if (l_Ghost == null || m_InCutscene)
        {
            PopObstacle(i_Obstacle);
        }
        else
        {
            Fail(i_Obstacle);
        }
    }

    private static GhostRings GetRings(Ghost i_Ghost)
    {
        GhostRings[] l_Rings = i_Ghost.GetComponentsInChildren<GhostRings>(true);
        return l_Rings.Length > 0 ? l_Rings[0] : null;
    }

    private static bool IsWebswingAction(CharacterActions.eCharacterActionType i_Action)
    {
        switch (i_Action)
        {
            case CharacterActions.eCharacterActionType.WEBSWING:
            case CharacterActions.eCharacterActionType.WEBSWING_2:
            case CharacterActions.eCharacterActionType.WEBSWING_3:
            case CharacterActions.eCharacterActionType.WEBSWING_DROP:
            case CharacterActions.eCharacterActionType.WEBSWING_DROP_2:
            case CharacterActions.eCharacterActionType.WEBSWING_DROP_3:
                return true;
            default:
                return false;
        }
    }
    #endregion

    #region Tap
    /// <summary>
    /// A tap inside a ready ghost is judged by Ghost.ActivateTrigger and performs its action. A tap
    /// with no ghost ready is a stumble. God mode and automatic ghosts play by themselves.
    /// </summary>
    public void ButtonTap()
    {
        if (IsDeadOrDying || m_InCutscene)
        {
            return;
        }

        Ghost l_Ghost = m_ReadyGhost;
        if (l_Ghost != null && l_Ghost.IsReady && !l_Ghost.IsTriggered)
        {
            if (GameplayManager.Instance.m_GodMode || l_Ghost.IsAutomaticTrigger || !IsControllable)
            {
                return;
            }

            Obstacle l_Obstacle = l_Ghost.Obstacle;
            string l_Accuracy = l_Ghost.ActivateTrigger(ColliderZ);
            l_Ghost.HandleAction();
            Succeed(l_Obstacle, l_Accuracy, true);
            return;
        }

        if (m_StumbleTimeLeft <= 0.0f)
        {
            Stumble();
        }
    }

    /// <summary>
    /// Called by Ghost.Update after an automatic or god-mode trigger picked TriggerAction.
    /// </summary>
    public void AttemptAction(bool i_Attempt, bool i_Automatic)
    {
        Obstacle l_Obstacle = NextObstacle;
        if (l_Obstacle == null)
        {
            TriggerAction = null;
            return;
        }

        if (!i_Attempt)
        {
            TriggerAction = null;
            Fail(l_Obstacle);
            return;
        }

        Ghost l_Ghost = l_Obstacle.GetGhostById(m_CharacterId);
        string l_Accuracy = AccuracyCalculator.GetPerfectAccuracyRatio().m_Name;
        if (l_Ghost != null)
        {
            l_Accuracy = AccuracyCalculator.Calculate(Mathf.Abs(ColliderZ - l_Ghost.transform.position.z), l_Ghost.CollidingRadius);
            // Only punches are passed on here; Ghost.Update handled the others.
            l_Ghost.HandleAction();
        }

        Succeed(l_Obstacle, l_Accuracy, !i_Automatic);
    }

    private void Succeed(Obstacle i_Obstacle, string i_Accuracy, bool i_Scored)
    {
        CharacterAction l_Action = TriggerAction;
        TriggerAction = null;

        // The actions read the next obstacle's per-path data, so it is still queued here.
        if (l_Action != null && i_Obstacle == NextObstacle)
        {
            l_Action();
        }

        if (i_Scored)
        {
            ScoreManager.Instance.AddAccuracy(i_Accuracy, m_CharacterId);
            ScoreManager.Instance.AddToScore(m_CharacterId, GetScore(i_Accuracy));
            LevelManager.Instance.m_CurrentObstaclesPress++;

            HUDWindow l_Hud = WindowManager.Instance.GetWindow<HUDWindow>();
            if (l_Hud != null)
            {
                l_Hud.ShowAccuracyFx(m_CharacterId, i_Accuracy);
            }
        }

        EndBossAttack(i_Obstacle);
        PopObstacle(i_Obstacle);
    }

    /// <summary>
    /// A missed ghost: the enemy attacks, the perfect streak breaks and the character dies.
    /// </summary>
    private void Fail(Obstacle i_Obstacle)
    {
        i_Obstacle.HandleCharacterFailAction();
        ScoreManager.Instance.AddAccuracy(string.Empty, m_CharacterId);
        EndBossAttack(i_Obstacle);
        PopObstacle(i_Obstacle);
        Die(i_Obstacle.m_IsAHole ? DeathType.Fall : DeathType.Enemy, i_Obstacle.Enemy);
    }

    private void EndBossAttack(Obstacle i_Obstacle)
    {
        if (i_Obstacle.m_BossAttackObstacle)
        {
            m_CancelBossAttackSlowMotionRequested = true;
            LevelManager.Instance.RequestCancelBossAttackSlowMotion();
        }
    }

    private float GetScore(string i_Accuracy)
    {
        AccuracyCalculator.AccuracyRatio[] l_Ratios = DifficultyManager.Instance.GetCurrentAccuracyRatios();
        for (int i = 0; i < l_Ratios.Length; i++)
        {
            if (l_Ratios[i] != null && l_Ratios[i].m_Name == i_Accuracy)
            {
                return (i < m_ScorePerAccuracy.Length) ? m_ScorePerAccuracy[i] : i + 1;
            }
        }

        return 0.0f;
    }

    private void Stumble()
    {
        switch (LevelManager.Instance.PlayMode)
        {
            case LevelManager.ePlayMode.WEBSWING:
                m_StumbleTimeLeft = DifficultyManager.Instance.GetWebSwingStumbleTweaks();
                break;
            case LevelManager.ePlayMode.FREEFALL:
                m_StumbleTimeLeft = DifficultyManager.Instance.GetFreefallStumbleTweaks();
                break;
            default:
                m_StumbleTimeLeft = DifficultyManager.Instance.GetRunStumbleTweaks();
                break;
        }

        m_Animator.DoTumbleAnim();
    }
    #endregion

    #region Death
    private void Die(DeathType i_Type, Enemy i_Enemy)
    {
        if (IsDeadOrDying || GameplayManager.Instance.m_GodMode)
        {
            return;
        }

        m_IsDying = true;
        m_DeathTimeLeft = m_DeathDuration;
        PlayerDeathType = i_Type;
        StopMotions();
        ClearObstacles();

        if (i_Enemy != null)
        {
            if (!string.IsNullOrEmpty(i_Enemy.m_PlayerDeathTrigger))
            {
                m_Animator.SetFloat(DEATH_VARIATION_FLOAT, i_Enemy.m_PlayerDeathVariation);
                m_Animator.SetTrigger(i_Enemy.m_PlayerDeathTrigger);
            }

            if (!string.IsNullOrEmpty(i_Enemy.m_FxPlayerDeathName))
            {
                PoolManager.Instance.GetObjectForType(i_Enemy.m_FxPlayerDeathName, transform.position, Quaternion.identity, false);
            }
        }

        HUDWindow l_Hud = WindowManager.Instance.GetWindow<HUDWindow>();
        if (l_Hud != null)
        {
            l_Hud.RemoveScoreOverlay(this);
        }

        if (LevelManager.Instance.BossAttackSlowMotionIsActive)
        {
            LevelManager.Instance.RequestCancelBossAttackSlowMotion();
        }

        if (m_OnDeath != null)
        {
            m_OnDeath(this);
        }
    }
    #endregion

    #region Actions
    public void ChangeLane()
    {
        Obstacle l_Obstacle = NextObstacle;
        if (l_Obstacle == null)
        {
            return;
        }

        m_Lane = l_Obstacle.m_DestinationLanes[PathIndex];
        StartMove(new Vector2(GetLaneX(m_Lane) - transform.localPosition.x, 0.0f), GetLaneMoveTime());
    }

    /// <summary>
    /// Moves to the obstacle's position for this path (x and y in the character container).
    /// </summary>
    public void Move()
    {
        Obstacle l_Obstacle = NextObstacle;
        if (l_Obstacle == null)
        {
            return;
        }

        Vector3 l_Target = l_Obstacle.m_MovePositions[PathIndex];
        Vector3 l_Position = transform.localPosition;
        StartMove(new Vector2(l_Target.x - l_Position.x, l_Target.y - l_Position.y), GetLaneMoveTime());
    }

    /// <summary>
    /// An arc of the jump height over the jump length of track, landing at the destination height.
    /// </summary>
    public void Jump()
    {
        Obstacle l_Obstacle = NextObstacle;
        if (l_Obstacle == null)
        {
            return;
        }

        m_JumpLength = Mathf.Max(MINIMUM_LENGTH, GetActionLength(l_Obstacle, l_Obstacle.m_JumpLengths[PathIndex],
            DifficultyManager.Instance.GetJumpLengthByType(CurrentActionType)));
        m_JumpHeight = l_Obstacle.m_OverrideValue ? l_Obstacle.m_JumpHeights[PathIndex]
            : DifficultyManager.Instance.GetJumpHeightByType(CurrentActionType);
        m_JumpRise = l_Obstacle.m_JumpDestinations[PathIndex] - transform.localPosition.y;
        m_JumpTravel = 0.0f;
        m_SlideLeft = 0.0f;
        m_Animator.DoJumpAnim();
    }

    public void Slide()
    {
        Obstacle l_Obstacle = NextObstacle;
        if (l_Obstacle == null)
        {
            return;
        }

        m_SlideLeft = GetActionLength(l_Obstacle, l_Obstacle.m_SlideLengths[PathIndex],
            DifficultyManager.Instance.GetSlideLengthByType(CurrentActionType));
        m_Animator.DoSlideAnim();
    }

    public void Punch()
    {
        m_Animator.DoPunchAnim();
    }

    /// <summary>
    /// Hangs below the anchor placed by CharacterActions; the first swing of a sequence keeps the
    /// scroll speed to restore at the roll.
    /// </summary>
    public void Webswing()
    {
        if (!m_InWebswing)
        {
            m_InWebswing = true;
            m_ScrollSpeedBeforeWebswing = LevelManager.Instance.ScrollSpeed;
        }

        StartSwing(WebswingRotationAnchorPosition);
        WebswingDropRotationAnchorPosition = WebswingRotationAnchorPosition;
        m_Animator.DoWebswingAnim();
    }

    /// <summary>
    /// Releases the web and swings on a new one, ahead of and above the character at the drop
    /// distance stored by CharacterActions.
    /// </summary>
    public void WebswingDrop()
    {
        Vector3 l_Offset = WebswingDropRotationAnchorPosition;
        StartSwing(transform.position + new Vector3(0.0f, Mathf.Abs(l_Offset.y), Mathf.Abs(l_Offset.z)));
        m_Animator.DoWebswingDropAnim();
    }

    /// <summary>
    /// Lets go of the web and rolls back to the run on the ground, at the speed kept before the
    /// swings.
    /// </summary>
    public void RollFromWebswing()
    {
        EndSwing();
        EndWebswing();
        m_Animator.DoRollAnim();
        StartMove(new Vector2(0.0f, -transform.localPosition.y), GetLaneMoveTime());
    }

    public void CallRotateToFreefall()
    {
        LevelManager.Instance.StartWorldRotation(-90.0f, LevelManager.eRotationType.PITCH);
        m_Animator.DoJumpToFreefallAnim();
        PlayCameraCueAnimation();
        CameraController.Instance.PlayCamFX(LevelManager.ePlayMode.FREEFALL, true);
        CameraController.Instance.StartFOVLerp();
    }

    public void CallRotateToHorizontal()
    {
        LevelManager.Instance.StartWorldRotation(90.0f, LevelManager.eRotationType.PITCH);
        m_Animator.DoRollToHorizontalAnim();
        PlayCameraCueAnimation();
        CameraController.Instance.PlayCamFX(LevelManager.ePlayMode.FREEFALL, false);
        CloseWings();
    }

    public void CallRotateToLeft()
    {
        LevelManager.Instance.StartWorldRotation(90.0f, LevelManager.eRotationType.YAW);
        m_Animator.DoLeftCornerAnim();
        PlayCameraCueAnimation();
    }

    public void CallRotateToRight()
    {
        LevelManager.Instance.StartWorldRotation(-90.0f, LevelManager.eRotationType.YAW);
        m_Animator.DoRightCornerAnim();
        PlayCameraCueAnimation();
    }

    /// <summary>
    /// The camera cue reached before the turn holds its animation (corner, leap, land); the first
    /// character to turn plays it, which anchors every living character until it ends.
    /// </summary>
    private static void PlayCameraCueAnimation()
    {
        if (!CameraController.Instance.IsAnimationPlaying)
        {
            CameraController.Instance.PlayAnimation();
        }
    }

    /// <summary>
    /// Slopes move the character to their height (container space) over their length of track;
    /// an elevation eases in and out.
    /// </summary>
    public void CollideWithSlope(float i_DestinationHeight, float i_Length, Slope.SlopeType i_Type, bool i_DeactivateMetal)
    {
        if (IsDeadOrDying)
        {
            return;
        }

        m_SlopeRise = i_DestinationHeight - transform.localPosition.y;
        m_SlopeLength = Mathf.Max(MINIMUM_LENGTH, i_Length);
        m_SlopeTravel = 0.0f;
        m_SlopeEased = i_Type == Slope.SlopeType.Elevation;
    }
    #endregion

    #region Motion
    private void UpdateMotion(float i_TrackStep, float i_DeltaTime)
    {
        Vector3 l_Position = transform.localPosition;

        if (m_MoveDuration > 0.0f)
        {
            float l_From = m_MoveTime / m_MoveDuration;
            m_MoveTime = Mathf.Min(m_MoveTime + i_DeltaTime, m_MoveDuration);
            float l_To = m_MoveTime / m_MoveDuration;
            l_Position.x += m_MoveDelta.x * (l_To - l_From);
            l_Position.y += m_MoveDelta.y * (l_To - l_From);
            if (m_MoveTime >= m_MoveDuration)
            {
                m_MoveDuration = 0.0f;
            }
        }

        // Heights are applied as changes, so the level's vertical offset adjustments are kept.
        if (m_JumpLength > 0.0f)
        {
            float l_From = m_JumpTravel / m_JumpLength;
            m_JumpTravel = Mathf.Min(m_JumpTravel + i_TrackStep, m_JumpLength);
            float l_To = m_JumpTravel / m_JumpLength;
            l_Position.y += GetJumpOffset(l_To) - GetJumpOffset(l_From);
            if (m_JumpTravel >= m_JumpLength)
            {
                m_JumpLength = 0.0f;
                m_Animator.DoReturnToRunAnim();
            }
        }

        if (m_SlopeLength > 0.0f)
        {
            float l_From = m_SlopeTravel / m_SlopeLength;
            m_SlopeTravel = Mathf.Min(m_SlopeTravel + i_TrackStep, m_SlopeLength);
            float l_To = m_SlopeTravel / m_SlopeLength;
            l_Position.y += m_SlopeRise * (GetSlopeProgress(l_To) - GetSlopeProgress(l_From));
            if (m_SlopeTravel >= m_SlopeLength)
            {
                m_SlopeLength = 0.0f;
            }
        }

        if (m_SlideLeft > 0.0f && (m_SlideLeft -= i_TrackStep) <= 0.0f)
        {
            m_Animator.DoReturnToRunAnim();
        }

        transform.localPosition = l_Position;

        if (m_SwingAnchor != null)
        {
            UpdateSwing();
        }
    }

    /// <summary>
    /// The anchor scrolls with the world; the hero keeps its z and hangs on a web of constant
    /// length, so it dips while the anchor passes overhead. The scroll speed rises then falls
    /// through the swing.
    /// </summary>
    private void UpdateSwing()
    {
        Vector3 l_Anchor = m_SwingAnchor.position;
        float l_Dz = l_Anchor.z - transform.position.z;
        float l_StartDz = Mathf.Max(Mathf.Abs(m_SwingStartDz), MINIMUM_LENGTH);

        if (l_Dz < -l_StartDz)
        {
            EndSwing();
            return;
        }

        Vector3 l_Position = transform.position;
        l_Position.y = l_Anchor.y - Mathf.Sqrt(Mathf.Max(0.0f, m_SwingRadius * m_SwingRadius - l_Dz * l_Dz));
        transform.position = l_Position;

        float l_Phase = Mathf.Clamp01((l_StartDz - l_Dz) / (2.0f * l_StartDz));
        if (l_Phase < 0.5f)
        {
            LevelManager.Instance.WebswingSpeedLerp(l_Phase * 2.0f, false);
        }
        else
        {
            LevelManager.Instance.WebswingSpeedLerp(l_Phase * 2.0f - 1.0f, true);
        }
    }

    private void StartSwing(Vector3 i_AnchorPosition)
    {
        EndSwing();
        m_JumpLength = 0.0f;
        m_SlopeLength = 0.0f;
        m_SlideLeft = 0.0f;

        Obstacle l_Obstacle = NextObstacle;
        Vector3 l_ToAnchor = i_AnchorPosition - transform.position;
        m_SwingRadius = Mathf.Sqrt(l_ToAnchor.y * l_ToAnchor.y + l_ToAnchor.z * l_ToAnchor.z);
        if (l_Obstacle == null || m_SwingRadius < MINIMUM_LENGTH)
        {
            return;
        }

        m_SwingStartDz = l_ToAnchor.z;
        m_SwingAnchor = new GameObject().transform;
        m_SwingAnchor.name = "WebswingAnchor";
        m_SwingAnchor.SetParent(l_Obstacle.transform, false);
        m_SwingAnchor.position = i_AnchorPosition;
    }

    private void EndSwing()
    {
        if (m_SwingAnchor != null)
        {
            Destroy(m_SwingAnchor.gameObject);
        }

        m_SwingAnchor = null;
    }

    private void EndWebswing()
    {
        if (m_InWebswing)
        {
            m_InWebswing = false;
            if (m_ScrollSpeedBeforeWebswing > 0.0f)
            {
                LevelManager.Instance.ScrollSpeed = m_ScrollSpeedBeforeWebswing;
            }
        }
    }

    private void StartMove(Vector2 i_Delta, float i_Duration)
    {
        m_MoveDelta = i_Delta;
        m_MoveTime = 0.0f;
        m_MoveDuration = i_Duration;

        if (i_Duration <= 0.0f)
        {
            m_MoveDuration = 0.0f;
            transform.localPosition += new Vector3(i_Delta.x, i_Delta.y, 0.0f);
        }
    }

    private void StopMotions()
    {
        EndSwing();
        m_MoveDuration = 0.0f;
        m_JumpLength = 0.0f;
        m_SlopeLength = 0.0f;
        m_SlideLeft = 0.0f;
    }

    private float GetJumpOffset(float i_Progress)
    {
        return m_JumpRise * i_Progress + 4.0f * m_JumpHeight * i_Progress * (1.0f - i_Progress);
    }

    private float GetSlopeProgress(float i_Progress)
    {
        return m_SlopeEased ? i_Progress * i_Progress * (3.0f - 2.0f * i_Progress) : i_Progress;
    }

    /// <summary>
    /// The obstacle's distance override wins, then its own value when it overrides, then the
    /// difficulty's.
    /// </summary>
    private static float GetActionLength(Obstacle i_Obstacle, float i_ObstacleValue, float i_DifficultyValue)
    {
        if (i_Obstacle.m_DistanceOverride >= 0.0f)
        {
            return i_Obstacle.m_DistanceOverride;
        }

        return i_Obstacle.m_OverrideValue ? i_ObstacleValue : i_DifficultyValue;
    }

    private float GetLaneX(LevelManager.eLane i_Lane)
    {
        return ((int)i_Lane - 1) * m_LaneWidth;
    }

    private float GetLaneMoveTime()
    {
        return LevelManager.Instance.PlayMode == LevelManager.ePlayMode.FREEFALL
            ? LevelManager.Instance.CharacterFreefallMoveSpeedInSeconds
            : LevelManager.Instance.CharacterMoveSpeedInSeconds;
    }

    /// <summary>
    /// Track scrolled this frame: only while the level scrolls (play or demo, not paused).
    /// </summary>
    private float GetTrackStep(bool i_Paused)
    {
        GameState l_State = GameplayManager.Instance.CurrentState;
        if (i_Paused || !(l_State is PlayState || l_State is DemoState))
        {
            return 0.0f;
        }

        return LevelManager.Instance.GetScrollDistance();
    }
    #endregion

    #region Cutscenes
    public void CutSceneAnim(CutSceneTrigger.CutSceneType i_Type)
    {
        BeginCutscene();

        switch (i_Type)
        {
            case CutSceneTrigger.CutSceneType.TransitionWebSwingIN:
                m_Animator.DoWebswingAnim();
                break;
            case CutSceneTrigger.CutSceneType.TransitionWebSwingOUT:
                EndWebswing();
                m_HeightAfterCutscene = 0.0f;
                m_Animator.DoRollAnim();
                break;
            case CutSceneTrigger.CutSceneType.CornerRT:
                m_Animator.DoRightCornerAnim();
                break;
            case CutSceneTrigger.CutSceneType.CornerLT:
                m_Animator.DoLeftCornerAnim();
                break;
            case CutSceneTrigger.CutSceneType.Land:
                m_HeightAfterCutscene = 0.0f;
                CloseWings();
                m_Animator.DoLandHardAnim();
                break;
            case CutSceneTrigger.CutSceneType.Leap:
                m_Animator.DoJumpToFreefallAnim();
                break;
        }
    }

    /// <summary>
    /// Leaving the web swing sends the webs out; the other cutscenes' webs come from the clips'
    /// events.
    /// </summary>
    public void CutSceneWebAnim(CutSceneTrigger.CutSceneType i_Type, Transform i_Anchor)
    {
        if (i_Type == CutSceneTrigger.CutSceneType.TransitionWebSwingOUT)
        {
            WebOutAnim();
        }
    }

    /// <summary>
    /// Parents the character to the cutscene anchor until the camera animation ends.
    /// </summary>
    public void SetAnchor(Transform i_Anchor)
    {
        BeginCutscene();

        if (i_Anchor != null)
        {
            transform.SetParent(i_Anchor, false);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }
    }

    private void BeginCutscene()
    {
        if (m_InCutscene)
        {
            return;
        }

        m_InCutscene = true;
        m_CutsceneFrames = 0;
        m_HeightAfterCutscene = transform.localPosition.y;
        StopMotions();
    }

    private void OnCameraAnimationEnded(CameraCue.AnimationId i_AnimationId)
    {
        if (m_InCutscene)
        {
            EndCutscene();
        }
    }

    /// <summary>
    /// Back in the character container at the x kept before the cutscene.
    /// </summary>
    private void EndCutscene()
    {
        m_InCutscene = false;

        Transform l_Container = GameplayManager.Instance.m_CharacterContainer;
        if (l_Container == null || IsDeadOrDying)
        {
            return;
        }

        transform.SetParent(l_Container, false);
        transform.localRotation = Quaternion.identity;
        transform.localPosition = new Vector3(m_XPositionBeforeCutscene - l_Container.position.x, m_HeightAfterCutscene, 0.0f);
    }
    #endregion

    #region Tutorial
    /// <summary>
    /// Event of the tutorial clip: the tap window opens.
    /// </summary>
    public void StartCheckForTutorialInput()
    {
        m_TutorialCheckInput = true;
        Debug.Log("Tutorial: player " + ((int)m_CharacterId + 1) + ", tap now");
    }

    /// <summary>
    /// A press before the window is too soon (a stumble); one inside it passes and shows the
    /// difficulty's tutorial accuracy. Only the first press counts.
    /// </summary>
    public void PressTutorialButton()
    {
        if (m_TutorialDone || m_TutorialFailed || m_TutorialPressed || m_TutorialTooSoon)
        {
            return;
        }

        if (!m_TutorialCheckInput)
        {
            // God mode presses every frame, so only its presses inside the window count.
            if (!GameplayManager.Instance.m_GodMode)
            {
                m_TutorialTooSoon = true;
                m_Animator.DoTumbleAnim();
            }
            return;
        }

        m_TutorialPressed = true;

        AccuracyCalculator.AccuracyRatio[] l_Ratios = DifficultyManager.Instance.GetCurrentAccuracyRatios();
        HUDWindow l_Hud = WindowManager.Instance.GetWindow<HUDWindow>();
        if (l_Hud != null && l_Ratios.Length > 0)
        {
            int l_Index = Mathf.Clamp(DifficultyManager.Instance.GetCurrentTutorialAccuracyRatioIndex(), 0, l_Ratios.Length - 1);
            l_Hud.ShowAccuracyFx(m_CharacterId, l_Ratios[l_Index].m_Name);
        }
    }

    /// <summary>
    /// Event at the end of the tutorial clip: a press in the window finishes the tutorial, anything
    /// else fails it (GameplayManager then opens the retry popup). The retry is the last try.
    /// </summary>
    public void CharacterTutoAnimEnded()
    {
        m_TutorialCheckInput = false;
        if (m_TutorialDone || m_TutorialFailed)
        {
            return;
        }

        m_TutorialDone = m_TutorialPressed || m_TutorialRetried;
        m_TutorialFailed = !m_TutorialDone;
    }

    /// <summary>
    /// After the rewind: the tutorial clip plays again for one more try.
    /// </summary>
    public void RetryTutorial()
    {
        m_TutorialRetried = true;
        m_TutorialFailed = false;
        m_TutorialPressed = false;
        m_TutorialTooSoon = false;
        m_TutorialCheckInput = false;
        m_Animator.SetTrigger(TUTORIAL_TRIGGER);
    }
    #endregion

    #region Animation events
    public void MediumWebswing()
    {
        SpawnWeb(m_RightHand, 0.0f, true, false);
    }

    public void LeftArmSwing(float i_Angle, bool i_Rotate, bool i_AnimIn)
    {
        SpawnWeb(m_LeftHand, i_Angle, i_Rotate, i_AnimIn);
    }

    public void RightArmSwing(float i_Angle, bool i_Rotate, bool i_AnimIn)
    {
        SpawnWeb(m_RightHand, i_Angle, i_Rotate, i_AnimIn);
    }

    public void WebOutAnim()
    {
        foreach (Web l_Web in m_Webs)
        {
            if (l_Web != null)
            {
                l_Web.SetTrigger(WEB_OUT_TRIGGER);
                l_Web.WebOutAnimSetup();
            }
        }
    }

    public void WebKill()
    {
        foreach (Web l_Web in m_Webs)
        {
            if (l_Web != null)
            {
                l_Web.PoolObject();
            }
        }

        m_Webs.Clear();
    }

    public void LandFX()
    {
        CameraController.Instance.ShakeCameraLanding();
    }

    public void OpenWings()
    {
        if (m_Wings != null)
        {
            m_Wings.SetActive(true);
        }
    }

    public void ToggleProjector(bool i_Active)
    {
        if (m_Projector != null)
        {
            m_Projector.SetActive(i_Active);
        }
    }

    private void CloseWings()
    {
        if (m_Wings != null)
        {
            m_Wings.SetActive(false);
        }

        ToggleProjector(false);
    }

    private void SpawnWeb(Transform i_Hand, float i_Angle, bool i_Rotate, bool i_AnimIn)
    {
        Transform l_Hand = (i_Hand != null) ? i_Hand : transform;
        GameObject l_Object = PoolManager.Instance.GetObjectForType(PoolObjectType.Web.ToString(), l_Hand.position, Quaternion.identity);
        Web l_Web = (l_Object != null) ? l_Object.GetComponent<Web>() : null;
        if (l_Web == null)
        {
            return;
        }

        l_Web.Setup(l_Hand, i_Angle, i_Rotate, i_AnimIn);
        m_Webs.Add(l_Web);
    }
    #endregion
}
