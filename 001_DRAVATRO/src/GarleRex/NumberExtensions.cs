using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarleRex
{
    public static class NumberExtensions
    {
        #region Public Methods

        /// <summary>
        /// True when the two values differ by at most i_Tolerance.
        /// </summary>
        public static bool ApproximateTo(this float i_Value, float i_Other, float i_Tolerance)
        {
            return Mathf.Abs(i_Value - i_Other) <= i_Tolerance;
        }

        // -----------------------------------------------------------------------
        /// <summary>
        /// Appends i_Create(0) to i_Create(i_Count - 1) to i_Output, in that order.
        /// </summary>
        public static void CreateList<T>(this int i_Count, Func<int, T> i_Create, List<T> i_Output)
        {
            for (int i = 0; i < i_Count; ++i)
            {
                i_Output.Add(i_Create(i));
            }
        }

        #endregion
    }
}
