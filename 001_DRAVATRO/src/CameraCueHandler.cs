/*
 * Stores an array of camera cues set in the inspector.
 */
using UnityEngine;



public class CameraCueHandler : MonoBehaviour 
{
	public CameraCue[] m_CameraCues = null;
}
