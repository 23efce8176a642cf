using UnityEngine;


/// <summary>
/// Class used to find the animator anchors Players/Camera.
/// This anchor must be set on the child of the player/camera BEFORE the CameraRig. Else the CamerRig wont follow
/// </summary>
public class BossPreFightAnchor : MonoBehaviour {

	/// <summary>
	/// Transform found through this component for the pre-fight animation.
	/// </summary>
	public Transform 	m_Anchor;
}
