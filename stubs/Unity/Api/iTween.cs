// Stand-in for the iTween tweening asset (a MonoBehaviour in the global namespace, with the project's UseFloatEasingFunction).
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// MoveTo adds an iTween component that moves its object over time in its own Update (scaled time unless
/// "ignoretimescale"), then sends "oncomplete" with SendMessage and removes itself. PutOnPath places an object
/// on a Catmull-Rom path through the given points.
/// </summary>
public partial class iTween : MonoBehaviour
{
    public enum EaseType
    {
        easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
        easeInQuart, easeOutQuart, easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint,
        easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo,
        easeInCirc, easeOutCirc, easeInOutCirc, linear, spring,
        easeInBounce, easeOutBounce, easeInOutBounce, easeInBack, easeOutBack, easeInOutBack,
        easeInElastic, easeOutElastic, easeInOutElastic, punch,
    }

    private bool m_Running;
    private bool m_TweenStarted;
    private float m_Elapsed;
    private float m_Time = 1f;
    private float m_Delay;
    private bool m_IsLocal;
    private bool m_IgnoreTimeScale;
    private EaseType m_Ease = EaseType.easeOutExpo;
    private Vector3 m_From;
    private Vector3 m_To;
    private string m_OnComplete;
    private GameObject m_OnCompleteTarget;
    private object m_OnCompleteParams;

    /// <summary>Adds an idle iTween component to the target.</summary>
    public static void Init(GameObject target)
    {
        target.AddComponent<iTween>();
    }

    /// <summary>Keys read: position (Vector3 or Transform), time, delay, easetype, islocal, ignoretimescale, oncomplete, oncompletetarget, oncompleteparams.</summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        iTween l_Tween = target.AddComponent<iTween>();
        object l_Position = args["position"];
        l_Tween.m_To = l_Position is Transform l_Transform ? l_Transform.position : (Vector3)l_Position;
        // Only the keys listed in the summary are read here; iTween's other MoveTo arguments, such
        // as speed, looptype, x, y, z, onstart or onupdate, are ignored by this stub.
        l_Tween.m_Time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
        l_Tween.m_Delay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f;
        if (args.ContainsKey("easetype"))
        {
            object l_Ease = args["easetype"];
            l_Tween.m_Ease = l_Ease is EaseType l_Type ? l_Type : (EaseType)Enum.Parse(typeof(EaseType), l_Ease.ToString(), true);
        }
        l_Tween.m_IsLocal = args.ContainsKey("islocal") && (bool)args["islocal"];
        l_Tween.m_IgnoreTimeScale = args.ContainsKey("ignoretimescale") && (bool)args["ignoretimescale"];
        l_Tween.m_OnComplete = args["oncomplete"] as string;
        l_Tween.m_OnCompleteTarget = args["oncompletetarget"] as GameObject ?? target;
        l_Tween.m_OnCompleteParams = args["oncompleteparams"];
        l_Tween.m_Running = true;
    }

    /// <summary>Stops and removes every iTween on the target; no oncomplete is sent.</summary>
    public static void Stop(GameObject target)
    {
        foreach (iTween l_Tween in target.GetComponents<iTween>())
        {
            l_Tween.m_Running = false;
            Destroy(l_Tween);
        }
    }

    public static void PutOnPath(GameObject target, Transform[] path, float percent)
    {
        Vector3[] l_Points = new Vector3[path.Length];
        for (int i = 0; i < path.Length; i++)
        {
            l_Points[i] = path[i].position;
        }
        if (l_Points.Length == 1)
        {
            target.transform.position = l_Points[0];
        }
        else if (l_Points.Length > 1)
        {
            target.transform.position = PointOnPath(l_Points, percent);
        }
    }

    /// <summary>Catmull-Rom through the points, with one mirrored control point added at each end.</summary>
    private static Vector3 PointOnPath(Vector3[] i_Path, float i_Percent)
    {
        int l_Count = i_Path.Length;
        Vector3[] l_Pts = new Vector3[l_Count + 2];
        Array.Copy(i_Path, 0, l_Pts, 1, l_Count);
        // This stub always mirrors the end points outward; iTween instead builds a continuous loop
        // when the path's first and last points are the same.
        l_Pts[0] = i_Path[0] + (i_Path[0] - i_Path[1]);
        l_Pts[l_Count + 1] = i_Path[l_Count - 1] + (i_Path[l_Count - 1] - i_Path[l_Count - 2]);
        int l_Sections = l_Pts.Length - 3;
        int l_Current = Math.Max(0, Math.Min((int)Math.Floor(i_Percent * l_Sections), l_Sections - 1));
        float u = i_Percent * l_Sections - l_Current;
        Vector3 a = l_Pts[l_Current], b = l_Pts[l_Current + 1], c = l_Pts[l_Current + 2], d = l_Pts[l_Current + 3];
        return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
    }

    /// <summary>The project's addition: the eased value (0 to 1) of a ratio (0 to 1) for any EaseType.</summary>
    public float UseFloatEasingFunction(EaseType i_EaseType, float i_Value)
    {
        string l_Name = i_EaseType.ToString();
        if (l_Name.StartsWith("easeInOut", StringComparison.Ordinal))
        {
            string l_Family = l_Name.Substring(9);
            return i_Value < 0.5f ? EaseIn(l_Family, i_Value * 2f) * 0.5f : 1f - EaseIn(l_Family, 2f - i_Value * 2f) * 0.5f;
        }
        if (l_Name.StartsWith("easeOut", StringComparison.Ordinal))
        {
            return 1f - EaseIn(l_Name.Substring(7), 1f - i_Value);
        }
        if (l_Name.StartsWith("easeIn", StringComparison.Ordinal))
        {
            return EaseIn(l_Name.Substring(6), i_Value);
        }
        if (i_EaseType == EaseType.spring)
        {
            float l_T = Mathf.Clamp01(i_Value);
            return (MathF.Sin(l_T * MathF.PI * (0.2f + 2.5f * l_T * l_T * l_T)) * MathF.Pow(1f - l_T, 2.2f) + l_T) * (1f + 1.2f * (1f - l_T));
        }
        return i_Value;
    }

    private static float EaseIn(string i_Family, float t)
    {
        switch (i_Family)
        {
            case "Quad": return t * t;
            case "Cubic": return t * t * t;
            case "Quart": return t * t * t * t;
            case "Quint": return t * t * t * t * t;
            case "Sine": return 1f - MathF.Cos(t * MathF.PI * 0.5f);
            case "Expo": return t <= 0f ? 0f : MathF.Pow(2f, 10f * (t - 1f));
            case "Circ": return 1f - MathF.Sqrt(Math.Max(0f, 1f - t * t));
            case "Back": return t * t * (2.70158f * t - 1.70158f);
            case "Bounce": return 1f - BounceOut(1f - t);
            case "Elastic": return t <= 0f || t >= 1f ? t : -MathF.Pow(2f, 10f * t - 10f) * MathF.Sin((10f * t - 10.75f) * (2f * MathF.PI / 3f));
            default: return t;
        }
    }

    private static float BounceOut(float t)
    {
        if (t < 1f / 2.75f)
        {
            return 7.5625f * t * t;
        }
        if (t < 2f / 2.75f)
        {
            t -= 1.5f / 2.75f;
            return 7.5625f * t * t + 0.75f;
        }
        if (t < 2.5f / 2.75f)
        {
            t -= 2.25f / 2.75f;
            return 7.5625f * t * t + 0.9375f;
        }
        t -= 2.625f / 2.75f;
        return 7.5625f * t * t + 0.984375f;
    }

    private void Update()
    {
        if (!m_Running)
        {
            return;
        }
        m_Elapsed += m_IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        if (m_Elapsed < m_Delay)
        {
            return;
        }
        if (!m_TweenStarted)
        {
            m_From = m_IsLocal ? transform.localPosition : transform.position;
            m_TweenStarted = true;
        }
        float l_Percent = m_Time > 0f ? Mathf.Clamp01((m_Elapsed - m_Delay) / m_Time) : 1f;
        Vector3 l_Position = m_From + (m_To - m_From) * UseFloatEasingFunction(m_Ease, l_Percent);
        if (m_IsLocal)
        {
            transform.localPosition = l_Position;
        }
        else
        {
            transform.position = l_Position;
        }
        if (l_Percent >= 1f)
        {
            m_Running = false;
            Destroy(this);
            if (!string.IsNullOrEmpty(m_OnComplete) && m_OnCompleteTarget != null)
            {
                if (m_OnCompleteParams != null)
                {
                    m_OnCompleteTarget.SendMessage(m_OnComplete, m_OnCompleteParams, SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    m_OnCompleteTarget.SendMessage(m_OnComplete, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }
}
