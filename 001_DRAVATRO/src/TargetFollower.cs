using UnityEngine;
using GarleRex;

/// <summary>
/// A screen-space UI element that follows a world target: each frame it moves to the target's
/// screen point (clamped to m_Constraints when m_ApplyConstraints), only when farther than
/// m_MinimumDistance, easing at m_LerpSpeed when m_LerpEnabled. Does nothing without a target.
/// </summary>
public class TargetFollower : MonoBehaviour
{
    #region Public Fields

    public Transform m_Target;
    public Rect m_Constraints;
    public bool m_ApplyConstraints;
    public float m_MinimumDistance;
    public bool m_LerpEnabled;
    public float m_LerpSpeed = 10.0f;

    #endregion

    #region Public Methods

    /// <summary>
    /// Jumps to the target's screen point at once.
    /// </summary>
    public void SnapToTarget()
    {
        Vector2 l_Point;
        if (TryGetTargetPoint(out l_Point))
        {
            MoveTo(l_Point);
        }
    }

    #endregion

    #region Mono

    private void LateUpdate()
    {
        Vector2 l_Point;
        if (!TryGetTargetPoint(out l_Point))
        {
            return;
        }

        Vector2 l_Current = transform.position;
        if (Vector2.Distance(l_Current, l_Point) <= m_MinimumDistance)
        {
            return;
        }

        // Unscaled, so the HUD keeps up during slow motion.
        MoveTo(m_LerpEnabled ? Vector2.Lerp(l_Current, l_Point, Mathf.Clamp01(m_LerpSpeed * Time.unscaledDeltaTime)) : l_Point);
    }

    #endregion

    #region Private Methods

    private bool TryGetTargetPoint(out Vector2 o_Point)
    {
        o_Point = Vector2.zero;

        Camera l_Camera = Camera.main;
        if (m_Target == null || l_Camera == null)
        {
            return false;
        }

        o_Point = l_Camera.WorldToScreenPoint(m_Target.position);
        if (m_ApplyConstraints)
        {
            o_Point = o_Point.Clamp(m_Constraints);
        }

        return true;
    }

    private void MoveTo(Vector2 i_Point)
    {
        // A screen-space canvas's world position is the screen point.
        transform.position = new Vector3(i_Point.x, i_Point.y, transform.position.z);
    }

    #endregion
}
