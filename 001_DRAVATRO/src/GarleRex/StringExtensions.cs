using System;

namespace GarleRex
{
    public static class StringExtensions
    {
        #region Public Methods

        public static bool IsNullOrEmpty(string i_String)
        {
            return string.IsNullOrEmpty(i_String);
        }

        // -----------------------------------------------------------------------
        /// <summary>
        /// Parses an exact member name of TEnum (as stored by [Enum] string fields). An unknown
        /// name throws.
        /// </summary>
        public static TEnum ParseToEnum<TEnum>(this string i_String) where TEnum : struct
        {
            return (TEnum)Enum.Parse(typeof(TEnum), i_String);
        }

        #endregion
    }
}
