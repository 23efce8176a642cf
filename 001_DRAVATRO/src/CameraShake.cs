using UnityEngine;

/// <summary>
/// On the camera: a shake along the impulse's direction, its amplitude proportional to the
/// impulse's strength, oscillating and fading out over m_Duration seconds. The offset is added to
/// the camera's local position and taken off again each frame.
/// </summary>
public class CameraShake : MonoBehaviour
{
    #region Private Fields

    [SerializeField]
    private float m_Duration = 0.4f;
    [SerializeField]
    private float m_Frequency = 25.0f;
    /// <summary>Amplitude in units per unit of impulse: 500 gives 0.25.</summary>
    [SerializeField]
    private float m_AmplitudePerImpulse = 0.0005f;

    private Vector3 m_Direction;
    private float m_Amplitude;
    private float m_Elapsed;
    private Vector3 m_AppliedOffset = Vector3.zero;

    #endregion

    #region Public Methods

    /// <summary>
    /// Starts a shake; it replaces the one running.
    /// </summary>
    public void Shake(Vector3 i_Impulse)
    {
        m_Direction = i_Impulse.normalized;
        m_Amplitude = i_Impulse.magnitude * m_AmplitudePerImpulse;
        m_Elapsed = 0.0f;
    }

    #endregion

    #region Mono

    private void LateUpdate()
    {
        RemoveOffset();

        if (m_Amplitude <= 0.0f)
        {
            return;
        }

        m_Elapsed += Time.deltaTime;
        if (m_Elapsed >= m_Duration)
        {
            m_Amplitude = 0.0f;
            return;
        }

        float l_Fade = 1.0f - m_Elapsed / m_Duration;
        m_AppliedOffset = m_Direction * (m_Amplitude * l_Fade * Mathf.Sin(m_Elapsed * m_Frequency * 2.0f * Mathf.PI));
        transform.localPosition += m_AppliedOffset;
    }

    private void OnDisable()
    {
        RemoveOffset();
        m_Amplitude = 0.0f;
    }

    #endregion

    #region Private Methods

    private void RemoveOffset()
    {
        transform.localPosition -= m_AppliedOffset;
        m_AppliedOffset = Vector3.zero;
    }

    #endregion
}
