/*
 * Holds a camera placement defined by an anchor transform, with a field of view, easing curve and
 * trigger type. Its properties read the anchor's pose, it looks up its parent LevelTile on first
 * use, and Comparison orders cues along their forward axis.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraCue : MonoBehaviour
{
    const float LEAPANIMTIME = 2.33f;
    const float LANDANIMTIME = 2.66f;
    const float WEBSWINGINANIMTIME = 3.33f;
    const float WEBSWINGOUTANIMTIME = 2f;
    const float CORNERANIMTIME = 3f;
    const float BOSSINANIMTIME = 4f;
    const float BOSSOUTANIMTIME = 4f;

    public Transform m_Anchor = null;
    public float m_FieldOfView = 60;
    public AnimationCurve m_EaseCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public TriggerType m_TriggerType = TriggerType.Dynamic;

    [HideInInspector]
    public AnimationId m_AnimationId;
    [HideInInspector]
    public Transform m_AnimationAnchor = null;
    [HideInInspector]
    public float m_ChaseDelay = -1.0f;

    LevelTile m_LevelTile = null;

    /// <summary>
    /// Gives a duration for each AnimationId; every enum member has an entry, None maps to zero,
    /// and both corner directions share one value.
    /// </summary>
    public readonly Dictionary<AnimationId, float> m_AnimationTimes = new Dictionary<AnimationId, float>
    {
        { AnimationId.None, 0 },
        { AnimationId.Leap, LEAPANIMTIME },
        { AnimationId.Land, LANDANIMTIME },
        { AnimationId.CornerRT, CORNERANIMTIME },
        { AnimationId.CornerLT, CORNERANIMTIME },
        { AnimationId.BossIN, BOSSINANIMTIME },
        { AnimationId.BossOUT, BOSSOUTANIMTIME },
        { AnimationId.TransitionWebSwingIN, WEBSWINGINANIMTIME },
        { AnimationId.TransitionWebSwingOUT, WEBSWINGOUTANIMTIME }
    };

    public enum AnimationId
    {
        None = 0,
        Leap = 1,
        Land,
        BossIN,
        BossOUT,
        CornerRT,
        CornerLT,
        TransitionWebSwingIN,
        TransitionWebSwingOUT
    }

    public enum TriggerType : byte
    {
        Dynamic,
        Animation,
        Boss,
        PreBoss,
        CharacterChase
    }


    /// <summary>
    /// Offset from this cue to the anchor, which must be assigned.
    /// </summary>
    public Vector3 RelativePosition
    {
        get { return m_Anchor.position - transform.position;  }
    }

    public Quaternion LookRotation
    {
        get { return m_Anchor.rotation;  }
    }

	public Vector3 Distance
	{
		get { return m_Anchor.position;  }
	}

    public LevelTile LevelTile
    {
        // Caches the LevelTile on this object or a parent; if none is found the field stays null
        // and the search reruns on each access.
        get { return m_LevelTile ?? (m_LevelTile = GetComponentInParent<LevelTile>()); }
    }

    public static int Comparison(CameraCue i_Left, CameraCue i_Right)
    {
        // Projects the offset from right to left onto left's forward axis. With left at z 0, right
        // at z 5 and forward +z, the dot is -5, so left sorts first.
        float leftToRight = Vector3.Dot(i_Left.transform.forward, i_Left.transform.position - i_Right.transform.position);
        if (leftToRight < 0)
            return -1;
        else if (leftToRight > 0)
            return 1;
        return 0;
    }
}
