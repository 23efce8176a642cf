/*
 * Lazily shows one pooled visual under this object and hands it back to the pool when this object
 * is destroyed, unless the pool manager is already gone.
 */
using UnityEngine;
using DRAVATRO;

public class ObstacleVisual : MonoBehaviour
{
    [SerializeField]
    private string m_ObstacleName = string.Empty;

    private LevelManager.ePlayMode m_PlayMode;
    private GameObject m_ObstacleVisualObject;

    private void OnDestroy()
    {
        if (m_ObstacleVisualObject != null &&
            !PoolManager.IsDestroyed())
        {
            PoolManager.Instance.PoolObject(m_ObstacleVisualObject);
        }
    }

    public void ShowObstacle()
    {
        if (m_ObstacleVisualObject == null)
        {
            m_PlayMode = GetComponentInParent<LevelTile>().m_PlayMode;

            // Without a serialized name, the play mode names the prefab; e.g. FREEFALL gives
            // FREEFALLObstacle.
            string tObstacleName = string.IsNullOrEmpty(m_ObstacleName) ? m_PlayMode.ToString() + "Obstacle" : m_ObstacleName;
            m_ObstacleVisualObject = PoolManager.Instance.GetObjectForType(tObstacleName);
            m_ObstacleVisualObject.transform.SetParent(transform);
            m_ObstacleVisualObject.transform.localPosition = Vector3.zero;
        }
    }
}
