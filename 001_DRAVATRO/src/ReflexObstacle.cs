/*
 * Moves an obstacle's enemy visual along a path of points as a character approaches. ShowObstacle
 * builds the path from offsets around the enemy's position, puts the enemy at its start and
 * registers OnUpdate. Each update turns the character's distance into a 0-to-1 ratio, eases it,
 * places the enemy at that point on the path and stops once the ratio reaches 1. Reset and
 * PoolOnDestroy unregister the update, and Reset also stops the tween.
 */
using UnityEngine;
using DRAVATRO;
using GarleRex;

public class ReflexObstacle : Obstacle
{
    public bool m_IsReflexObstacle = true;

    public float m_StartsMovingAt = 30.0f;
    public float m_FinishesMovingAt = 5.0f;

    public iTween.EaseType m_EaseType = iTween.EaseType.linear;
    public Vector3[] m_MovementPathPositions = new Vector3[Constants.PLAYER_COUNT];

    private bool m_MovingObstacle = false;
    private float m_RatioOfPath = 0.0f;

    private PlayerID m_PlayerId = PlayerID.One;

    private Transform[] m_MovementPath;

    private iTween m_VisualTween = null;

    private void Awake()
    {
        // Sized to the offsets set in the inspector; the slots start empty.
        m_MovementPath = new Transform[m_MovementPathPositions.Length];
    }

    public override void ShowObstacle()
    {
        base.ShowObstacle();

        // Runs once per use: m_MovingObstacle blocks repeat calls until Reset or PoolOnStart, and
        // with no enemy there is nothing to move.
        if (m_MovingObstacle || Enemy == null)
        {
            return;
        }

        UpdateManager.Instance.RegisterListener(OnUpdate);
        iTween.Init(Enemy.gameObject);
        m_VisualTween = Enemy.GetComponent<iTween>();
        AdjustMovementPathForLocalPos();

        iTween.PutOnPath(Enemy.gameObject, m_MovementPath, Constants.FIRST_INDEX);

        m_MovingObstacle = true;
    }

    public override void Reset()
    {
        m_MovingObstacle = false;
        // No enemy visual may have been loaded, as in ShowObstacle.
        if (Enemy != null)
        {
            iTween.Stop(Enemy.gameObject);
        }

        if (UpdateManager.Exists())
        {
            UpdateManager.Instance.UnregisterListener(OnUpdate);
        }
    }

    private void OnUpdate()
    {
        CalculatePathRatio();
        iTween.PutOnPath(Enemy.gameObject, m_MovementPath, m_VisualTween.UseFloatEasingFunction(m_EaseType, m_RatioOfPath));

        if (m_RatioOfPath >= 1.0f)
        {
            UpdateManager.Instance.UnregisterListener(OnUpdate);
        }
    }

    private void PoolOnStart()
    {
        m_MovingObstacle = false;
    }

    protected override void PoolOnDestroy()
    {
        if (UpdateManager.Exists())
        {
            UpdateManager.Instance.UnregisterListener(OnUpdate);
        }
    }

    protected override void InitGhost(PlayerID i_CharacterId, PlayerID i_PathId)
    {
        // Keeps the path id rather than the character id, and CalculatePathRatio measures against
        // that character.
        m_PlayerId = i_PathId;
        m_CharacterGhosts[(int)i_CharacterId].Init(i_CharacterId, m_CharacterActions[(int)i_PathId], m_AutomaticTrigger, m_IsReflexObstacle, m_RotationSpeedOverride);
    }

    private void AdjustMovementPathForLocalPos()
    {
        for (int tPointIndex = Constants.FIRST_INDEX; tPointIndex < m_MovementPathPositions.Length; tPointIndex++)
        {
            // The points made at the first show are moved for the next ones.
            Transform tTransform = m_MovementPath[tPointIndex] != null ? m_MovementPath[tPointIndex] : new GameObject().transform;
            tTransform.SetParent(transform);
            tTransform.position = Enemy.transform.position + m_MovementPathPositions[tPointIndex];
            m_MovementPath[tPointIndex] = tTransform;
        }
    }

    private void CalculatePathRatio()
    {
        Character tCharacter = LevelManager.Instance.Characters[(int)m_PlayerId];

        if (tCharacter.IsDeadOrDying)
        {
            // If that character is dead or dying, the distance is measured to the other player
            // instead.
            tCharacter = (m_PlayerId == PlayerID.One) ? LevelManager.Instance.Characters[(int)PlayerID.Two] : LevelManager.Instance.Characters[(int)PlayerID.One];
        }

        Vector3 tCharacterPosition = tCharacter.transform.position;
        float tDistanceToCharacter = Vector3.Distance(transform.position, tCharacterPosition);

        // The sign comes from whether the obstacle's own world position lies at z >= 0, not from
        // which side the character is on.
        tDistanceToCharacter = (Vector3.Dot(transform.position.normalized, Vector3.forward) >= 0.0f) ? tDistanceToCharacter : -tDistanceToCharacter;

        // E.g. with starts at 30 and finishes at 5, a distance of 30 gives 0, 17.5 gives 0.5 and 5
        // gives 1; anything beyond clamps to 0 or 1.
        m_RatioOfPath = Mathf.Clamp01((m_StartsMovingAt - tDistanceToCharacter) / (m_StartsMovingAt - m_FinishesMovingAt));
    }
}
