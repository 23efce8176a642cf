/*
 * Randomizes the local rotation each time the object is enabled, drawing each flagged axis angle
 * from [-m_RotationRange, m_RotationRange], so a range of 30 gives -30 to 30 degrees.
 */
using UnityEngine;

public class RandomRotation : MonoBehaviour
{

	public float m_RotationRange;

	public bool m_RandomRotX;

	public bool m_RandomRotY;

	public bool m_RandomRotZ;

	private float m_ValueX;

	private float m_ValueY;

	private float m_ValueZ;

    Transform m_Transform;

    void Awake()
    {
        m_Transform = gameObject.transform;
    }

	void OnEnable()
	{
		if(m_RandomRotX)
		{
			m_ValueX = Random.Range(-m_RotationRange, m_RotationRange);
		}
		
		if(m_RandomRotY)
		{
			m_ValueY = Random.Range(-m_RotationRange, m_RotationRange);
		}
		
		if(m_RandomRotZ)
		{
			m_ValueZ = Random.Range(-m_RotationRange, m_RotationRange);
		}
		
		// Unflagged axes keep their stored angle, which is zero unless it was set earlier.
		m_Transform.localRotation = Quaternion.Euler(m_ValueX, m_ValueY, m_ValueZ);
	}

}
