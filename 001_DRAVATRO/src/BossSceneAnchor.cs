using UnityEngine;

/// <summary>
/// Class storing references to the scene objets, used by the boss animation
/// </summary>
public class BossSceneAnchor : MonoBehaviour
{
	/// <summary>
	/// Assigned in the scene; nothing here fills them, so unset entries stay null.
	/// </summary>
	public Transform m_Boss;
	public Transform m_SP1;
	public Transform m_SP2;
	public Transform m_Camera;

}
