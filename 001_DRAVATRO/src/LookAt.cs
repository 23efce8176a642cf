using UnityEngine;

/// <summary>
/// A billboard: turns its object to face m_Target, m_WorldUp being up. Done when enabled, then every
/// frame while m_AutoRefresh is set, and only while the target is within m_UpdateRange.
/// </summary>
public class LookAt : MonoBehaviour
{
    #region Public Fields

    public Transform m_Target;
    public Vector3 m_WorldUp = Vector3.up;
    public bool m_AutoRefresh = true;
    /// <summary>0 or less: any distance.</summary>
    public float m_UpdateRange = 0.0f;

    #endregion

    #region Mono

    private void OnEnable()
    {
        Refresh();
    }

    private void LateUpdate()
    {
        if (m_AutoRefresh)
        {
            Refresh();
        }
    }

    #endregion

    #region Private Methods

    private void Refresh()
    {
        if (m_Target == null)
        {
            return;
        }

        if (m_UpdateRange > 0.0f && (m_Target.position - transform.position).sqrMagnitude > m_UpdateRange * m_UpdateRange)
        {
            return;
        }

        transform.LookAt(m_Target, m_WorldUp);
    }

    #endregion
}
