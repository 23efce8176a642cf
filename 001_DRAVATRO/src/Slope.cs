/*
 * Acts as a trigger that, when a character enters, passes it the target height, a horizontal slope
 * length, the slope type and whether to turn metal off.
 */
using DRAVATRO;
using UnityEngine;

public class Slope : MonoBehaviour
{
    public enum SlopeType
    {
        Elevation,
        Slope
    }

    [SerializeField]
    private float m_DestinationHeight           = 0.0f;

    [SerializeField]
    private bool m_DeactivateMetal              = false;

    [SerializeField]
    private float m_SlopingSpeedMultiplier      = 1.0f;

    [SerializeField]
    private SlopeType m_SlopeType               = SlopeType.Slope;

    public float DestinationHeight { get { return m_DestinationHeight; } set { m_DestinationHeight = value; } }

    protected virtual void OnTriggerEnter(Collider otherCollider)
    {
        Character tCharacter = otherCollider.GetComponent<Character>();

        if (tCharacter != null)
        {
            // The length is the z scale times the cosine of the X tilt, e.g. a scale of 10 tilted
            // 60 degrees gives 5, which is then scaled by the multiplier.
            float tSlopeLength = transform.localScale.z * Mathf.Cos(Mathf.Deg2Rad * transform.localEulerAngles.x);
            tCharacter.CollideWithSlope(m_DestinationHeight, tSlopeLength * m_SlopingSpeedMultiplier, m_SlopeType, m_DeactivateMetal);
        }
    }
}
