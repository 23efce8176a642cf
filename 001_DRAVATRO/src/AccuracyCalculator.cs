using System;
using UnityEngine;

/// <summary>
/// Grades a tap from how far the character is from the ghost's centre. The grades (ratios) are a
/// list ordered worst to best; the last one is the perfect grade.
/// </summary>
public static class AccuracyCalculator
{
    #region Public Types

    /// <summary>
    /// One grade: its name, and the lowest accuracy (1 at the ghost's centre, 0 at its radius and
    /// beyond) that earns it. Values rise along the list.
    /// </summary>
    [Serializable]
    public class AccuracyRatio
    {
        public string m_Name;
        public float m_Value;
    }

    #endregion

    #region Public Methods

    public static string Calculate(float i_Distance, float i_Radius)
    {
        return Calculate(i_Distance, i_Radius, DifficultyManager.Instance.GetCurrentAccuracyRatios());
    }

    public static AccuracyRatio GetPerfectAccuracyRatio()
    {
        return GetPerfectAccuracyRatio(DifficultyManager.Instance.GetCurrentAccuracyRatios());
    }

    /// <summary>
    /// The name of the best grade, from the last, whose value the accuracy reaches; the first
    /// grade's name when it reaches none; empty when there are no grades.
    /// </summary>
    public static string Calculate(float i_Distance, float i_Radius, AccuracyRatio[] i_Ratios)
    {
        if (i_Ratios == null || i_Ratios.Length == 0)
        {
            return string.Empty;
        }

        float l_Accuracy = i_Radius > 0.0f ? 1.0f - Mathf.Clamp01(Mathf.Abs(i_Distance) / i_Radius) : (i_Distance == 0.0f ? 1.0f : 0.0f);

        for (int i = i_Ratios.Length - 1; i >= 0; --i)
        {
            if (i_Ratios[i] != null && l_Accuracy >= i_Ratios[i].m_Value)
            {
                return i_Ratios[i].m_Name;
            }
        }

        return i_Ratios[0] != null ? i_Ratios[0].m_Name : string.Empty;
    }

    /// <summary>
    /// The last grade of the list, or null when there is none.
    /// </summary>
    public static AccuracyRatio GetPerfectAccuracyRatio(AccuracyRatio[] i_Ratios)
    {
        return (i_Ratios == null || i_Ratios.Length == 0) ? null : i_Ratios[i_Ratios.Length - 1];
    }

    #endregion
}
