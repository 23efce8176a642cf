/*
 * Holds a level tile's obstacles, environments and cutscene triggers, plus optional camera cues.
 * Awake may create a cue handler from a Resources prefab, and the CameraCues property then reads
 * and writes the handler's array instead of the tile's own. Reset clears the obstacle and
 * environment visuals, zeroes the rotation and queues the tile's return to the pool.
 * GetNextTileRotation takes the turn for the following tile from the obstacles' first actions.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Gamelogic.Extensions;
using DRAVATRO;
using GarleRex;

public class LevelTile : Tile
{
    private const int                           VISUAL_REFRESH_INTERVAL    = 5;
    private const int                           MAXIMUM_CHILD_REFRESH      = 6;

    public LevelManager.ePlayMode               m_PlayMode;

    [SerializeField, Enum(typeof(CameraCueType))]
    private string                              m_CameraCueType;

    private CameraCueHandler                    m_CameraCueHandler          = null;
    public Transform                            m_AnimationAnchor          = null;
    public Transform                            m_CameraCueParent          = null;

    /// <summary>
    /// One start lane per player, indexed by player; both default to the center lane.
    /// </summary>
    public LevelManager.eLane[]                 m_StartLanes              = new LevelManager.eLane[Constants.PLAYER_COUNT]
    {
        LevelManager.eLane.CENTER_LANE,
        LevelManager.eLane.CENTER_LANE
    };

    private CameraCue[]                         m_CameraCues              = new CameraCue[0];
    [SerializeField]
    protected List<Obstacle>                    m_Obstacles               = new List<Obstacle>(); 
    [SerializeField]
    protected List<Environment>                 m_Environments            = new List<Environment>();
    [SerializeField]
    protected List<CutSceneTrigger>             m_CutSceneTrigger          = new List<CutSceneTrigger>();

    private Dictionary<Player.ePathId, List<Vector3>> m_CachedPaths;

    /// <summary>
    /// Returns the cue array in use: the handler's once Awake has created one, otherwise the tile's
    /// own, so callers need not know which exists.
    /// </summary>
    public CameraCue[] CameraCues
    {
        get
        {
            return (m_CameraCueHandler != null) ? m_CameraCueHandler.m_CameraCues : m_CameraCues;
        }

        set
        {
            if (m_CameraCueHandler == null)
            {
                m_CameraCues = value;
            }
            else
            {
                m_CameraCueHandler.m_CameraCues = value;
            }
        }
    }

    public string GetCameraCueType { get { return m_CameraCueType; } }
    public List<Obstacle> Obstacles { get { return m_Obstacles; } }
    public List<Environment> Environments { get { return m_Environments; } }
    public List<CutSceneTrigger> CutSceneTriggers { get { return m_CutSceneTrigger; } }
    public Vector3 WorldRotation { get; set; }

    /// <summary>
    /// Length along the tile's local z between its two links; e.g. a previous link at z = -5 and a
    /// next link at z = 20 give 25.
    /// </summary>
    public float Distance { get { return m_NextTileLink.localPosition.z - m_PreviousTileLink.localPosition.z; } }

    protected Dictionary<Player.ePathId, List<Vector3>> CachedPaths { get { return m_CachedPaths ?? (m_CachedPaths = new Dictionary<Player.ePathId, List<Vector3>>()); } }

    private void Awake()
    {
        // An empty type or None leaves the handler null. A type X loads
        // Autoscroller/CameraCue/CameraCueX; if that prefab is missing the handler also stays null
        // and the tile's own cue array is used.
        if (!string.IsNullOrEmpty(m_CameraCueType))
        {

            if (m_CameraCueType != CameraCueType.None.ToString())
            {
                GameObject tCameraCuePrefab = Resources.Load(string.Format("Autoscroller/CameraCue/CameraCue{0}", m_CameraCueType)) as GameObject;

                if (tCameraCuePrefab != null)
                {
                    m_CameraCueHandler = Instantiate(tCameraCuePrefab).GetComponent<CameraCueHandler>();
                    // Strips the suffix that Instantiate adds, so the object keeps the prefab's
                    // name.
                    m_CameraCueHandler.gameObject.name = m_CameraCueHandler.gameObject.name.Replace("(Clone)", string.Empty);
                    m_CameraCueHandler.transform.SetParent(m_CameraCueParent);
                    // Resetting local position and scale after reparenting puts the handler at the
                    // parent's origin at unit scale.
                    m_CameraCueHandler.transform.localPosition = Vector3.zero;
                    m_CameraCueHandler.transform.localScale = Vector3.one;

                    if (m_AnimationAnchor != null && m_CameraCueHandler.m_CameraCues != null && m_CameraCueHandler.m_CameraCues.Length > 0)
                    {
                        // Only the first cue gets the tile's animation anchor, and only when both
                        // the anchor and at least one cue exist.
                        m_CameraCueHandler.m_CameraCues[Constants.FIRST_INDEX].m_AnimationAnchor = m_AnimationAnchor;
                    }
                }
            }
        }
    }

    public virtual void Reset()
    {
        transform.eulerAngles = Vector3.zero;
        ClearVisual();

        // The tile is not pooled here but later, when the callback queue runs PoolLevelTile.
        CallbackQueueManager.Instance.RegisterCallback(PoolLevelTile);
    }

    void PoolLevelTile()
    {
        PoolManager.Instance.PoolObject(gameObject);
    }

    public Quaternion GetNextTileRotation()
    {
        // Scanning from the last obstacle lets the latest rotating obstacle decide. Only each
        // obstacle's first-player action is read, and obstacles without a world-rotation action
        // are passed over; e.g. ROTATE_WORLD_TO_FREEFALL maps forward onto down, a 90-degree turn
        // about X, and no match gives identity.
        for (int tIndex = m_Obstacles.Count - 1; tIndex >= 0; tIndex--)
        {
            switch (m_Obstacles[tIndex].m_CharacterActions[Constants.FIRST_INDEX])
            {
                case CharacterActions.eCharacterActionType.ROTATE_WORLD_TO_FREEFALL:
                    return Quaternion.FromToRotation(Vector3.forward, Vector3.down);
                case CharacterActions.eCharacterActionType.ROTATE_WORLD_TO_HORIZONTAL:
                    return Quaternion.FromToRotation(Vector3.forward, Vector3.up);
                case CharacterActions.eCharacterActionType.ROTATE_WORLD_TO_LEFT:
                    return Quaternion.FromToRotation(Vector3.forward, Vector3.left);
                case CharacterActions.eCharacterActionType.ROTATE_WORLD_TO_RIGHT:
                    return Quaternion.FromToRotation(Vector3.forward, Vector3.right);
            }
        }

        return Quaternion.identity;
    }

    private void ClearVisual()
    {
        m_Obstacles.ForEach(obstacle => obstacle.ClearVisual());
        m_Environments.ForEach(environment => environment.RequestClearVisual());
    }
}
