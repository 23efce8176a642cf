/*
 * Tap target that finds its Obstacle on itself or a parent and decides when, and how accurately, a
 * character's action fires. Init sets the player id, action name and automatic flag. Each pool
 * start clears the trigger flags and waits one late update to size the capsule collider from the
 * obstacle or the difficulty tweaks. Update drives the demo path: when its obstacle is the
 * collided character's next one and DemoEnterTrigger is set, it waits until the z-distance grade
 * matches the target grade, then picks and attempts the action. ActivateTrigger, HandleAction and
 * RewindGhost are called from outside, and Reset clears per-use state.
 */
using UnityEngine;
using DRAVATRO;
using GarleRex;

public class Ghost : MonoBehaviour
{
    private PlayerID m_GhostId;
    private Color m_InitialColor;
    private bool m_IsReady;
    [Enum(typeof(CharacterActions.eCharacterActionType), false)]
    private string m_CharacterActionType;
    private bool m_IsTriggered;
    private bool m_HasBeenTriggered;
    private bool m_AutomaticTrigger;
    private bool m_DemoEnterTrigger;

    private AccuracyCalculator.AccuracyRatio m_DemoTapAccuracy;

    private Character m_CollidedCharacter = null;
    private Collider m_CharacterCollider;
    private Obstacle m_Obstacle;
    private Renderer m_RendererToCheck;

    public CapsuleCollider m_Collider;

    /// <summary>
    /// Radius passed to AccuracyCalculator.Calculate. It is separate from m_Collider.radius, which
    /// the late update sets from the obstacle or the difficulty tweaks.
    /// </summary>
    private float m_CollidingRadius = 1f;

    public PlayerID GhostId { get { return m_GhostId; } set { m_GhostId = value; } }
    /// <summary>
    /// Returns the field directly, so it stays null until the Obstacle property below has done the
    /// parent lookup.
    /// </summary>
    public Obstacle GhostObstacle { get => m_Obstacle; }
    public bool HasBeenTriggered { get => m_HasBeenTriggered; set => m_HasBeenTriggered = value; }
    public bool IsTriggered { get => m_IsTriggered; }
    public bool IsReady { get => m_IsReady; set => m_IsReady = value; }
    public bool IsAutomaticTrigger { get => m_AutomaticTrigger; }
    public AccuracyCalculator.AccuracyRatio DemoTapAccuracy { get => m_DemoTapAccuracy; set => m_DemoTapAccuracy = value; }
    public bool DemoEnterTrigger { get => m_DemoEnterTrigger; set => m_DemoEnterTrigger = value; }
    public Character CollidedCharacter { get { return m_CollidedCharacter; } set { m_CollidedCharacter = value; } }
    public Collider CharacterCollider { get => m_CharacterCollider; set => m_CharacterCollider = value; }
    public float CollidingRadius { get => m_CollidingRadius; set => m_CollidingRadius = value; }

    public Obstacle Obstacle
    {
        get
        {
            // Caches the lookup. If no Obstacle is found, the field stays null and the search
            // repeats on every access.
            if (m_Obstacle != null)
            {
                return m_Obstacle;
            }
            else
            {
                return m_Obstacle = GetComponentInParent<Obstacle>();
            }
        }
    }

    public string CharacterActionType => m_CharacterActionType;

    public enum eGhostTapAccuracy
    {
        POOR,
        OKAY,
        GOOD,
        GREAT,
        PERFECT
    }

    private void Awake()
    {
    }

    void PoolOnStart()
    {
        // During PreLoadState objects are only created to fill the pools, so no flags are reset
        // and no listener is registered.
        if (PreLoadState.IsCurrent)
        {
            return;
        }

        m_HasBeenTriggered = false;
        m_DemoEnterTrigger = false;

        // Collider setup is deferred to the next late dispatch. The listener removes itself there,
        // so it runs once per pool start.
        Singleton<GarleRex.UpdateManager>.Instance.RegisterListener(OnLateUpdateSetCapsuleCollider, GarleRex.UpdateManager.DispatcherId.LATE);
    }

    void OnLateUpdateSetCapsuleCollider()
    {
        Singleton<GarleRex.UpdateManager>.Instance.UnregisterListener(OnLateUpdateSetCapsuleCollider, GarleRex.UpdateManager.DispatcherId.LATE);

        DifficultyInfos.GlobalTweaks w_TweakSettings = DifficultyManager.Instance.GetCurrentDifficultySetting().m_GlobalTweaks;

        m_Collider = GetComponent<CapsuleCollider>();

        // Only x is zeroed, centring the ghost across the obstacle while keeping its height and
        // depth.
        transform.localPosition = new Vector3(0, transform.localPosition.y, transform.localPosition.z);

        if (Obstacle != null)
        {
            // An easier obstacle's own touch radius wins over the tweaks. Otherwise freefall tiles
            // use the freefall ghost radius and every other play mode uses the regular one. With
            // neither an override nor a tile, the collider keeps its current radius.
            if (Obstacle.m_EasierObstacle)
            {
                m_Collider.radius = m_Obstacle.m_TouchRadiusOverride;

            }
            else if (Obstacle.Tile != null)
            {
                m_Collider.radius = Obstacle.Tile.m_PlayMode == LevelManager.ePlayMode.FREEFALL ? w_TweakSettings.m_GhostTouchRadiusFreefall : w_TweakSettings.m_GhostTouchRadius;
            }
        }
    }

    void PoolOnDestroy()
    {
        if (PreLoadState.IsCurrent)
        {
            return;
        }
    }

    void Update()
    {
        // Without a collided character, or during a cutscene, any pending demo trigger is dropped
        // so it cannot fire later.
        if (m_CollidedCharacter == null || m_CollidedCharacter.IsInCutscene)
        {
            m_DemoEnterTrigger = false;
            return;
        }

        // Only the ghost of the character's next obstacle may act, so obstacles are handled in
        // queue order.
        if (m_CollidedCharacter.m_Obstacles.Count <= 0 || m_CollidedCharacter.NextObstacle != Obstacle)
        {
            return;
        }

        // Runs before the DemoEnterTrigger gate, so an obstacle below z = -2 leaves the queue even
        // when no demo trigger is pending.
        if (Obstacle.transform.position.z < -2f)
        {
            CheckForceRemoval();
        }

        float w_ColliderToGhostDistance = 0f;
        string w_CurrentCharacterTapAccuracy = string.Empty;
        string w_SuccessiveTapAccuracy = string.Empty;

        if (!m_DemoEnterTrigger)
        {
            return;
        }

        bool w_IsForceTrigger = false;
        if (Obstacle != null && Obstacle.m_ForceTrigger)
        {
            w_IsForceTrigger = true;
        }

        // Accuracy depends only on z distance. For example, a collider centre at z = 3.4 and a
        // ghost at z = 3.0 give 0.4, which Calculate grades against m_CollidingRadius.
        w_ColliderToGhostDistance = Mathf.Abs(m_CharacterCollider.bounds.center.z - transform.position.z);
        w_CurrentCharacterTapAccuracy = AccuracyCalculator.Calculate(w_ColliderToGhostDistance, m_CollidingRadius);

        // In god mode the target is the perfect grade's name; otherwise it is the grade set in
        // DemoTapAccuracy. A forced trigger skips this wait.
        w_SuccessiveTapAccuracy = GameplayManager.Instance.m_GodMode ? AccuracyCalculator.GetPerfectAccuracyRatio().m_Name : m_DemoTapAccuracy.m_Name;

        if (!w_IsForceTrigger && w_CurrentCharacterTapAccuracy != w_SuccessiveTapAccuracy)
        {
            return;
        }

        CharacterActions.eCharacterActionType w_ActionType = m_CharacterActionType.ParseToEnum<CharacterActions.eCharacterActionType>();
        m_CollidedCharacter.TriggerAction = CharacterActions.PickCharacterAction(m_CollidedCharacter, w_ActionType);

        // God mode, automatic triggers and controllable characters attempt the action. Any other
        // character only hears the grade sound, and AttemptAction is passed false.
        bool w_AttemptAction = GameplayManager.Instance.m_GodMode || m_AutomaticTrigger || m_CollidedCharacter.IsControllable;
        if (w_AttemptAction)
        {
            if (m_CollidedCharacter != null)
            {
                ActivateTrigger(m_CollidedCharacter.GetComponent<Collider>().bounds.center.z);
            }

            // Punch Action
            if (CharacterActionType != "PUNCH")
            {
                // PUNCH is left out here. HandleAction is the path that forwards it in automatic
                // or god mode.
                Obstacle.HandleCharacterAction(w_ActionType);
            }
        }
        else
        {
            // ActivateTrigger plays the sound when the action is attempted.
            PlayTriggerSound(w_CurrentCharacterTapAccuracy);
        }

        m_CollidedCharacter.AttemptAction(w_AttemptAction, m_AutomaticTrigger);
        // Cleared after one pass so each demo trigger fires the action once.
        m_DemoEnterTrigger = false;
    }

    private void CheckForceRemoval()
    {
        // Looks the character up by ghost id rather than using the collided character. It removes
        // the head of that character's obstacle queue only when the head is this obstacle.
        Character w_character = GameplayManager.Instance.GetSpecificPlayer((int)m_GhostId).Character;
        if (w_character.m_Obstacles.Count > 0 && w_character.m_Obstacles[0] == Obstacle)
        {
            w_character.m_Obstacles.RemoveAt(0);
        }
    }

    private void PlayTriggerSound(string i_Accuracy)
    {
        // The sound depends on where the grade sits in the current ratio list. With four ratios,
        // index 3 plays awesome, index 2 great, and indices 0 and 1 good. A name not in the list
        // plays nothing, and the loop does not stop at a match, so a repeated name plays once per
        // entry.
        AccuracyCalculator.AccuracyRatio[] w_Accuracies = DifficultyManager.Instance.GetCurrentAccuracyRatios();

        for (int i = 0; i < w_Accuracies.Length; i++)
        {
            if (w_Accuracies[i].m_Name == i_Accuracy)
            {
                if (i == w_Accuracies.Length - 1)
                {
                    DRAVATRO_Audio.AudioManager.Instance.Play(DRAVATRO_Audio.AudioID_Global.fx_success_03_awesome);
                }
                else if (i == w_Accuracies.Length - 2)
                {
                    DRAVATRO_Audio.AudioManager.Instance.Play(DRAVATRO_Audio.AudioID_Global.fx_success_02_great);
                }
                else
                {
                    DRAVATRO_Audio.AudioManager.Instance.Play(DRAVATRO_Audio.AudioID_Global.fx_success_01_good);
                }
            }
        }
    }

    public string ActivateTrigger(float i_CharacterColliderZPosition, bool i_IsWebswing = false)
    {
        CharacterActions.eCharacterActionType w_ActionType = m_CharacterActionType.ParseToEnum<CharacterActions.eCharacterActionType>();

        // The webswing path only records HasBeenTriggered and leaves TriggerAction alone. The
        // other path needs a non-null collided character.
        if (i_IsWebswing)
        {
            m_HasBeenTriggered = true;
        }
        else
        {
            m_CollidedCharacter.TriggerAction = CharacterActions.PickCharacterAction(m_CollidedCharacter, w_ActionType);
        }

        // The ghost stays triggered and not ready until RewindGhost or Reset clears these flags.
        m_IsTriggered = true;
        m_IsReady = false;

        // Graded the same way as in Update, but against the z passed in by the caller.
        float w_ColliderToGhostDistance = Mathf.Abs(i_CharacterColliderZPosition - transform.position.z);
        string w_AccuracyResult = AccuracyCalculator.Calculate(w_ColliderToGhostDistance, m_CollidingRadius);
        PlayTriggerSound(w_AccuracyResult);

        return w_AccuracyResult;
    }

    public void RewindGhost()
    {
        m_IsTriggered = false;
        m_IsReady = false;
    }

    public void HandleAction()
    {
        // Complements Update. With an automatic trigger or in god mode, only PUNCH gets through
        // here, since Update already forwards the other actions on an attempt; otherwise every
        // action is forwarded.
        if (m_AutomaticTrigger || GameplayManager.Instance.m_GodMode)
        {
            if (m_CharacterActionType != "PUNCH")
            {
                return;
            }
        }

        CharacterActions.eCharacterActionType w_ActionType = m_CharacterActionType.ParseToEnum<CharacterActions.eCharacterActionType>();
        Obstacle.HandleCharacterAction(w_ActionType);
    }

    /// <summary>
    /// Clears the trigger, target and character state. m_GhostId is kept, and the final call uses
    /// it to clear that player's light.
    /// </summary>
    public void Reset()
    {
        m_CharacterActionType = string.Empty;
        m_AutomaticTrigger = false;
        m_DemoEnterTrigger = false;
        m_DemoTapAccuracy = null;
        m_CollidedCharacter = null;
        m_CharacterCollider = null;
        m_Obstacle = null;

        m_IsReady = false;
        m_IsTriggered = false;
        m_HasBeenTriggered = false;

        ArcadeManager.Instance.ClearPlayerLight(m_GhostId);
    }

    public void Init(PlayerID i_GhostId, CharacterActions.eCharacterActionType i_CharacterAction, bool i_AutomaticTrigger = false, bool i_ReflexObstacle = false, float i_RotationSpeedOverride = -1f)
    {
        m_GhostId = i_GhostId;
        m_CharacterActionType = i_CharacterAction.ToString();
        m_AutomaticTrigger = i_AutomaticTrigger;
    }
}
