/*
 * Defines an obstacle on a level tile, set up per player with an action, a destination lane and
 * jump, slide and move values, in arrays sized by the player count. Start places a ghost container
 * behind the obstacle. ShowGhost spawns a pooled hint ghost per character in that container,
 * shaped by the tile's play mode, and HideGhost returns it. LoadVisual picks a pooled visual
 * matching both actions and keeps any Enemy on it for HandleCharacterAction and
 * HandleCharacterFailAction. Boss-attack obstacles instead fire one boss attack, either delayed
 * from ShowGhost or at once from a character action.
 */
using UnityEngine;
using DRAVATRO;
using Gamelogic.Extensions;
using GarleRex;
using System.Collections.Generic;
using System;
using Constants = DRAVATRO.Constants;

public class Obstacle : MonoBehaviour, ICameraCollidable
{
	/// <summary>
	/// Local z of the ghost container: 2.5 units behind the obstacle unless the easier-obstacle
	/// modifier in Start moves it.
	/// </summary>
	private const float                         GHOST_CONTAINER_DISTANCE_FROM_OBSTACLE  = -2.5f;
	/// <summary>
	/// Ghost prefab names indexed by character, entry 0 for the first character and entry 1 for the
	/// second.
	/// </summary>
	private readonly List<string>				RUN_GHOST_NAMES  		                = new List<string> { "RunActionGhost_Red", "RunActionGhost_Blue" };
	private readonly List<string>				RING_GHOST_NAMES 		                = new List<string> { "RingActionGhost_Red", "RingActionGhost_Blue" };
	private readonly List<string>				FALL_GHOST_NAMES 		                = new List<string> { "FallActionGhost_Red", "FallActionGhost_Blue" };

    public bool m_TutorialObstacle = false;
    public bool m_BossAttackObstacle = false;
    public BossAttackType m_BossAttackType = BossAttackType.Burst;

    public enum BossAttackType
    {
        Burst,
        Lane, 
        ArcRightward,
        ArcLeftward
    }

    #region Standard
    [Space]
    public LevelManager.eLane m_Lane;
    public Transform m_GhostContainer;
	/// <summary>
	/// Indexed by path id in ShowGhost and InitGhost, and read as entries 0 and 1 when a visual is
	/// chosen.
	/// </summary>
	public CharacterActions.eCharacterActionType[] m_CharacterActions = new CharacterActions.eCharacterActionType[Constants.PLAYER_COUNT] 
		{ CharacterActions.eCharacterActionType.CHANGE_LANE,
		  CharacterActions.eCharacterActionType.CHANGE_LANE };

	public LevelManager.eLane[]                 m_DestinationLanes = new LevelManager.eLane[Constants.PLAYER_COUNT]
	{
		LevelManager.eLane.CENTER_LANE,
		LevelManager.eLane.CENTER_LANE
	};

	// Move
	public Vector3[] 				            m_MovePositions = new Vector3[Constants.PLAYER_COUNT] { Vector3.zero, Vector3.zero };

	// Jump
	public bool                                 m_OverrideValue     = false;
	public float[] 					            m_JumpLengths 		= new float[Constants.PLAYER_COUNT] { 1.0f, 1.0f };
	public float[] 					            m_JumpHeights 		= new float[Constants.PLAYER_COUNT] { 1.0f, 1.0f };
	public float[] 					            m_JumpDestinations 	= new float[Constants.PLAYER_COUNT];
    public bool[]                               m_JumpSetIsOnMetal  = new bool[Constants.PLAYER_COUNT];

    // Slide
    public float[]                              m_SlideLengths      = new float[Constants.PLAYER_COUNT] { 1.0f, 1.0f };

    //Webswing
    public float                                m_WebswingAnchorDistance = 10.0f;
    public float                                m_WebswingPeakOffset = 2.5f;
    public float                                m_WebswingLerpSpeed = 2.0f;
    #endregion

    public float                                m_DistanceOverride      = -1.0f;

	public bool                                 m_DualObstacle          = false;
	public bool                                 m_AutomaticTrigger      = false;
	public bool                                 m_ForceSpecificObstacle = false;

    public bool                                 m_EasierObstacle            = false;
    public bool                                 m_ForceTrigger         = false;

    public bool                                 m_IsAHole          = false;

    /// <summary>
    /// Read by Start as a ghost distance for easier obstacles and by ShowGhost as a boss delay
    /// multiplier, where a negative value counts as 1.
    /// </summary>
    public float                                m_TouchRadiusOverride    = -1.0f;
	public float                                m_RotationSpeedOverride  = -1.0f;
    [Enum(typeof(ObstacleManager.ObstacleType))]
    public string                               m_ForcedObstacleType = "NONE";
    
    public ObstacleManager.ObstacleType         m_ObstacleType = ObstacleManager.ObstacleType.NONE;

    public Transform                            m_Laser;

    [HideInInspector]
    public Ghost[]                              m_CharacterGhosts       = new Ghost[Constants.PLAYER_COUNT];

    /// <summary>
    /// Set by RequestBossAttack and cleared only in PoolOnStart, so each use of the obstacle fires
    /// at most one boss attack through ShowGhost and HandleCharacterAction.
    /// </summary>
    private bool m_BossAttackDone = false;

    private Enemy                               m_Enemy;
    private GameObject                          m_Visual;
    private LevelTile                           m_Tile;

    private PlayerID                            m_ID;

    public Enemy Enemy { get { return m_Enemy; } }
    public bool TriggersAutomatically { get { return m_AutomaticTrigger; } }
    /// <summary>
    /// Looked up lazily from the parents and forgotten in PoolOnStart, so a reused obstacle finds
    /// its current tile.
    /// </summary>
    public LevelTile Tile { get { return m_Tile ?? (m_Tile = GetComponentInParent<LevelTile>()); } }

	private void Start()
	{
		if (m_GhostContainer == null)
		{
			m_GhostContainer = new GameObject().transform;
			m_GhostContainer.name = "GhostContainer";
			m_GhostContainer.SetParent(transform);
		}

        DifficultyInfos.GlobalTweaks tGlobalTweaks = DifficultyManager.Instance.GetCurrentDifficultySetting().m_GlobalTweaks;
        float tEasierObstacleModifier = 0;
        if (m_EasierObstacle)
        {
            // Example: an override of 3 and a global ghost distance of 1 give a modifier of 2, so
            // the container sits at z = -2.5 - 2 = -4.5; without the flag it stays at -2.5.
            tEasierObstacleModifier = m_TouchRadiusOverride - tGlobalTweaks.m_GhostDistanceFromObstacles; 
        }

        m_GhostContainer.transform.localPosition = new Vector3(m_GhostContainer.transform.localPosition.x, m_GhostContainer.transform.localPosition.y, GHOST_CONTAINER_DISTANCE_FROM_OBSTACLE - tEasierObstacleModifier);

    }


    /// <summary>
    /// Drops the cached visual, enemy and tile and re-arms the boss attack, so the next use carries
    /// no state from the last.
    /// </summary>
    private void PoolOnStart()
    {
        m_Enemy = null;
        m_Visual = null;
        m_Tile = null;
        
        m_BossAttackDone = false;
    }

    protected virtual void PoolOnDestroy()
	{
	}

	public void ShowGhost(PlayerID i_CharacterId, PlayerID i_PathId)
	{
		int tCharacterIndex = (int)i_CharacterId;
		int tPathIndex = (int)i_PathId;

		// The character id picks the ghost slot and the ghost colour, and the path id picks which
		// action the ghost shows. Nothing is spawned while the slot is filled or the path's action
		// is NONE.
		if (m_CharacterGhosts[tCharacterIndex] == null && m_CharacterActions[tPathIndex] != CharacterActions.eCharacterActionType.NONE)
		{
			GameObject tGhostObject;
			Vector3 tWorldRotation = transform.localEulerAngles;

			if (m_BossAttackObstacle && !m_BossAttackDone)
			{
                // The touch radius override doubles as a multiplier on the boss attack delay here;
                // left unset (negative), the delay is taken as it is.
                Invoke("RequestBossAttack", BossManager.Instance.GetAttackDelay() * (m_TouchRadiusOverride < 0 ? 1f : m_TouchRadiusOverride)); // Give time for the character to reach tile
            }

            switch (Tile.m_PlayMode)
            {
                case LevelManager.ePlayMode.WEBSWING:
                case LevelManager.ePlayMode.FREEFALL:
                    // Webswing uses ring ghosts and freefall uses fall ghosts; every other mode
                    // falls through to the run ghosts below.
                    List<string> tGhosts = (Tile.m_PlayMode == LevelManager.ePlayMode.WEBSWING) ? RING_GHOST_NAMES : FALL_GHOST_NAMES;

                    tGhostObject = PoolManager.Instance.GetObjectForType(tGhosts[tCharacterIndex], m_GhostContainer.position, Quaternion.identity, isEnabled: false);

                    // These ghosts take the obstacle's local angles with 180 added to Y. Run
                    // ghosts ignore the obstacle and always use (0, 90, 0).
                    tWorldRotation.y += 180.0f;

                    // Passing true includes inactive children, so every LookAt on the ghost aims
                    // at the main camera, with the ghost's up as world up.
                    LookAt[] tLookAts = tGhostObject.GetComponentsInChildren<LookAt>(true);
                    for (int tLookAtCounter = Constants.FIRST_INDEX; tLookAtCounter < tLookAts.Length; tLookAtCounter++)
                    {
                        if (tLookAts[tLookAtCounter] != null)
                        {
                            tLookAts[tLookAtCounter].m_Target = Camera.main.transform;
                            tLookAts[tLookAtCounter].m_WorldUp = tGhostObject.transform.up;
                            tLookAts[tLookAtCounter].m_AutoRefresh = true;
                            tLookAts[tLookAtCounter].m_UpdateRange = 100.0f;
                            tLookAts[tLookAtCounter].enabled = true;
                        }
                    }
                    break;
                default:
                    tGhostObject = PoolManager.Instance.GetObjectForType(RUN_GHOST_NAMES[tCharacterIndex], m_GhostContainer.position, Quaternion.identity, isEnabled: false);

                    tWorldRotation = new Vector3(0, 90, 0);
                    break;
            }
            
            // The ghost spawns at the container's world position and is then parented; the local
            // position set below replaces that position.
            tGhostObject.transform.parent = m_GhostContainer;
			m_CharacterGhosts[tCharacterIndex] = tGhostObject.GetComponent<Ghost>();

			Vector3 tLocalPosition = Vector3.zero;
			// Freefall ghosts sit 0.25 above the container origin, all others 0.5 below.
			tLocalPosition.y += (Tile.m_PlayMode == LevelManager.ePlayMode.FREEFALL) ? 0.25f : -0.5f;

			tGhostObject.transform.localEulerAngles = tWorldRotation;
			tGhostObject.transform.localPosition    = tLocalPosition;
			InitGhost(i_CharacterId, i_PathId);
		}
	}

    private void RequestBossAttack()
    {
        // Cancelling first means that a second delayed call, e.g. one left when ShowGhost ran for
        // both characters, never fires after this one.
        CancelInvoke("RequestBossAttack");

        switch (m_BossAttackType)
        {
            case BossAttackType.Burst:
                // Burst and lane attacks aim at the obstacle's own lane; the arc attacks use a
                // fixed right or left lane.
                BossManager.Instance.m_Boss.RequestShootBurst(m_Lane);
                break;

            case BossAttackType.Lane:
                BossManager.Instance.m_Boss.RequestShootLane(m_Lane);
                break;

            case BossAttackType.ArcRightward:
                BossManager.Instance.m_Boss.RequestShootArc(LevelManager.eLane.RIGHT_LANE);
                break;

            case BossAttackType.ArcLeftward:
                BossManager.Instance.m_Boss.RequestShootArc(LevelManager.eLane.LEFT_LANE);
                break;
        }

        m_BossAttackDone = true;

    }

    public void HideGhost(PlayerID i_GhostId)
	{
		int tCharacterIndex = (int)i_GhostId;

		// The slot is emptied after pooling, so a later ShowGhost for this character spawns a
		// fresh ghost.
		if (m_CharacterGhosts[tCharacterIndex] != null)
		{
			PoolManager.Instance.PoolObject(m_CharacterGhosts[tCharacterIndex].gameObject);
			m_CharacterGhosts[tCharacterIndex].Reset();
			m_CharacterGhosts[tCharacterIndex] = null;
		}
	}

	public virtual void Reset()
    {

	}

	public Ghost GetGhostById(PlayerID i_CharacterId)
	{
		return m_CharacterGhosts[(int)i_CharacterId];
	}

	public virtual void ShowObstacle()
    {

    }

	public void RequestLoadVisual()
	{
		CallbackQueueManager.Instance.RegisterCallback(LoadVisual);
	}

	public void LoadVisual()
	{
		LoadVisual(Tile.m_PlayMode);
	}

	public void LoadVisual(LevelManager.ePlayMode i_PlayMode)
	{
		// Returns without work when a visual is already loaded or when neither player's action is
		// one of the five kinds that have a visual.
		if (m_Visual != null || !m_CharacterActions.Any(CharacterActionHasVisual))
		{
			return;
		}

		string tVisualName = GetVisualName();

		if (string.IsNullOrEmpty(tVisualName))
		{
			return;
		}

		// A null result leaves m_Visual null, so a later call tries again.
		m_Visual = PoolManager.Instance.GetObjectForType(tVisualName, false, true);

		if (m_Visual == null)
		{
			return;
		}

		m_Enemy = m_Visual.GetComponent<Enemy>();

		if (m_Enemy != null)
		{
			m_Enemy.m_Obstacle = this;
			m_Enemy.SetTrigger("Spawn");
		}

		m_Visual.transform.SetParent(transform, false);

		if (m_DualObstacle)
		{
			CheckDualObstacle();
			// Setting local x to minus the obstacle's own local x cancels its sideways offset.
			// E.g. an obstacle at x = 2 gets its visual at local x = -2, which is x = 0 in the
			// parent's space when the obstacle has no rotation or scale.
			m_Visual.transform.localPosition = new Vector3(-transform.localPosition.x, 0, 0);
		}
	}

	private void CheckDualObstacle()
	{
		if (m_DualObstacle)
		{
			// Renderers are switched on only in single-character play or when the last ghost
			// initialised was for character One. Because m_ID is set in InitGhost, the result
			// depends on which ghost was shown last.
			if (LevelManager.Instance.Characters.Count == 1 || m_ID == PlayerID.One )
			{
				MeshRenderer[] renderList = m_Visual.GetComponentsInChildren<MeshRenderer>();
				for (int i = 0; i < renderList.Length; i++)
				{
					renderList[i].enabled = true;
				}
			}
		}
	}

	protected virtual string GetVisualName()
	{
		if (m_ForceSpecificObstacle)
        {
			return m_ForcedObstacleType;
		}

        List<string> tVisualNameList = GetVisualNameList();
		// A null or empty list gives an empty name, which makes LoadVisual return; otherwise one
		// entry is picked at random.
		return (tVisualNameList == null || tVisualNameList.Count <= 0) ? string.Empty : tVisualNameList.Random();
	}

    private List<string> GetVisualNameList()
    {
        if(m_DualObstacle)
        {
            // Both lookups are keyed by the two players' actions in order, and dual obstacles draw
            // from a separate list.
            return ObstacleManager.Instance.GetDualObstacles(m_CharacterActions[0], m_CharacterActions[1]);
        }
        else
        {
            return ObstacleManager.Instance.GetObstacles(m_CharacterActions[0], m_CharacterActions[1]);
        }
    }

    public void ClearVisual()
	{
		// A second call returns here, because the reference is cleared after pooling.
		if (m_Visual == null)
		{
			return;
		}

		PoolManager.Instance.PoolObject(m_Visual);
		m_Visual = null;
	}

	public void HandleCharacterAction(CharacterActions.eCharacterActionType i_Action)
	{
		// Boss obstacles ignore the kind of action: the first call fires the attack if it has not
		// run yet, and later calls do nothing.
		if (m_BossAttackObstacle)
		{
			if (!m_BossAttackDone)
			{
				RequestBossAttack();
			}

			return;
		}

		switch (i_Action)
		{
			case CharacterActions.eCharacterActionType.PUNCH:
			case CharacterActions.eCharacterActionType.SLIDE:
			case CharacterActions.eCharacterActionType.JUMP:
				if (m_Enemy != null)
				{
					m_Enemy.KnockOut();
				}
				break;
		}
	}

	public void HandleCharacterFailAction()
	{
		// A failed action makes the enemy attack, except on boss obstacles, which do nothing.
		if (m_BossAttackObstacle)
		{
			return;
		}

		if (m_Enemy != null)
		{
			m_Enemy.Attack();
		}
	}

	protected virtual void InitGhost(PlayerID i_CharacterId, PlayerID i_PathId)
	{
		// Records the character id that CheckDualObstacle reads, then initialises the ghost with
		// the path's action as a non-reflex ghost.
		m_ID = i_CharacterId;
		m_CharacterGhosts[(int)i_CharacterId].Init(i_CharacterId, m_CharacterActions[(int)i_PathId], m_AutomaticTrigger, i_ReflexObstacle: false, i_RotationSpeedOverride: m_RotationSpeedOverride);
	}

	private bool ObstacleHasAction(CharacterActions.eCharacterActionType i_Action)
	{
		return m_CharacterActions[0] == i_Action || m_CharacterActions[1] == i_Action;
	}

	private bool CharacterActionHasVisual(CharacterActions.eCharacterActionType i_Action)
	{
		switch (i_Action)
		{
			// Only these five actions have a visual; any other action, such as a world rotation,
			// gives none.
			case CharacterActions.eCharacterActionType.CHANGE_LANE:
			case CharacterActions.eCharacterActionType.MOVE:
			case CharacterActions.eCharacterActionType.JUMP:
			case CharacterActions.eCharacterActionType.SLIDE:
			case CharacterActions.eCharacterActionType.PUNCH:
				return true;
			default:
				return false;
		}
	}
}
