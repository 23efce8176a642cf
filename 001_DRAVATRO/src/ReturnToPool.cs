using UnityEngine;

/// <summary>
/// Put on a pooled effect: returns its GameObject to the PoolManager by itself m_Delay seconds
/// (scaled time) after it was enabled, or at once through ForcePoolObject.
/// </summary>
public class ReturnToPool : MonoBehaviour
{
    #region Private Fields

    /// <summary>
    /// The effect's length; 0 or less keeps the object out until ForcePoolObject.
    /// </summary>
    [SerializeField]
    private float m_Delay = 1.0f;

    private float m_TimeLeft;

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns the object now; its pending timed return is dropped.
    /// </summary>
    public void ForcePoolObject()
    {
        m_TimeLeft = m_Delay;

        if (!PoolManager.IsDestroyed())
        {
            PoolManager.Instance.PoolObject(gameObject);
        }
    }

    #endregion

    #region Mono

    private void OnEnable()
    {
        m_TimeLeft = m_Delay;
    }

    private void Update()
    {
        if (m_Delay <= 0.0f)
        {
            return;
        }

        m_TimeLeft -= Time.deltaTime;
        if (m_TimeLeft <= 0.0f)
        {
            ForcePoolObject();
        }
    }

    #endregion
}
