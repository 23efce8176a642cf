/*
 * Asset holding a transition duration and the curve that shapes its progress.
 */
using UnityEngine;

[System.Serializable]
public class CameraTransitionScriptableObject : ScriptableObject
{
    public float m_Duration;
    public AnimationCurve m_Curve;
}
