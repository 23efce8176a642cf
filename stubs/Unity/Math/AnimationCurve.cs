// Stand-in for UnityEngine.AnimationCurve and Keyframe (Hermite curve between keys, clamped outside).
using System;

namespace UnityEngine
{
    [Serializable]
    public partial struct Keyframe
    {
        [SerializeField] private float m_Time;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_InSlope;
        [SerializeField] private float m_OutSlope;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InSlope = inTangent;
            m_OutSlope = outTangent;
        }

        public float time => m_Time;
        public float value => m_Value;
        public float inTangent => m_InSlope;
        public float outTangent => m_OutSlope;
    }

    [Serializable]
    public partial class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Curve = new Keyframe[0];

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            m_Curve = keys ?? new Keyframe[0];
        }

        /// <summary>
        /// This returns the curve's own array, so writing into it changes the curve at once.
        /// Unity's keys getter returns a copy, so edits only take effect when the array is assigned
        /// back. The constructor above also stores the caller's array as it is.
        /// </summary>
        public Keyframe[] keys => m_Curve;

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        public float Evaluate(float time)
        {
            Keyframe[] l_Keys = m_Curve ?? new Keyframe[0];
            if (l_Keys.Length == 0)
            {
                return 0f;
            }
            if (time <= l_Keys[0].time)
            {
                return l_Keys[0].value;
            }
            for (int i = 1; i < l_Keys.Length; i++)
            {
                if (time <= l_Keys[i].time)
                {
                    Keyframe l_A = l_Keys[i - 1];
                    Keyframe l_B = l_Keys[i];
                    float l_Dt = l_B.time - l_A.time;
                    if (l_Dt <= 0f)
                    {
                        return l_B.value;
                    }
                    float t = (time - l_A.time) / l_Dt;
                    float t2 = t * t;
                    float t3 = t2 * t;
                    return (2f * t3 - 3f * t2 + 1f) * l_A.value + (t3 - 2f * t2 + t) * l_Dt * l_A.outTangent
                        + (-2f * t3 + 3f * t2) * l_B.value + (t3 - t2) * l_Dt * l_B.inTangent;
                }
            }
            return l_Keys[l_Keys.Length - 1].value;
        }
    }
}
