/*
 * An immutable inclusive range over a comparable value type. It offers a membership test and
 * returns widened copies that cover new values.
 */
using System;

namespace GarleRex
{
    /// <summary>
    /// Generic struct that can represent a range of values of most types;
    /// according to the parameter's restrictions
    /// </summary>
    public struct Range<T> where T : struct, IComparable
    {
        #region Public Fields

        public readonly T Minimum;
        public readonly T Maximum;

        #endregion

        // #######################################################################
        #region Public Methods

        public Range(T i_Maximum)
        {
            // With only a maximum, the minimum is default(T), so Range<int>(5) is 0..5.
            Minimum = default(T);
            Maximum = i_Maximum;
        }

        // -----------------------------------------------------------------------
        public Range(T i_Minimum, T i_Maximum)
        {
            Minimum = i_Minimum;
            Maximum = i_Maximum;
        }

        // -----------------------------------------------------------------------
        public bool ValueIsInRange(T i_Value)
        {
            // Both ends are inclusive: for 0..5, the values 0 and 5 pass and 6 fails. The bounds
            // are never reordered, so if Minimum exceeds Maximum, no value passes.
            return i_Value.CompareTo(Minimum) >= 0 && i_Value.CompareTo(Maximum) <= 0;
        }

        // -----------------------------------------------------------------------
        public Range<T> EncapsulateValue(T i_Value)
        {
            // The fields are readonly, so a new range is returned. For 2..5, the value 7 gives
            // 2..7, 0 gives 0..5, and 3 returns this range unchanged.
            if (i_Value.CompareTo(Minimum) < 0)
            {
                return new Range<T>(i_Value, Maximum);
            }
            else if (i_Value.CompareTo(Maximum) > 0)
            {
                return new Range<T>(Minimum, i_Value);
            }

            return this;
        }

        // -----------------------------------------------------------------------
        public override string ToString()
        { return string.Format("{0}..{1}", Minimum.ToString(), Maximum.ToString()); }
        #endregion
    }
}
