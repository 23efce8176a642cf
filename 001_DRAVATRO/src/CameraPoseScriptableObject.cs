/*
 * Asset holding a camera pose: position, rotation as a Vector3, and field of view.
 */
using UnityEngine;

[System.Serializable]
public class CameraPoseScriptableObject : ScriptableObject
{
	public Vector3 m_Position;
	public Vector3 m_Rotation;
	public float m_FieldOfView;
}
