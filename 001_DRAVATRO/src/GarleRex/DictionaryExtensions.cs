using System.Collections.Generic;

namespace GarleRex
{
    public static class DictionaryExtensions
    {
        #region Public Methods

        /// <summary>
        /// Adds the pair only when the key is absent; an existing value is kept.
        /// </summary>
        public static void AddUnique<TKey, TValue>(this Dictionary<TKey, TValue> i_Dictionary, TKey i_Key, TValue i_Value)
        {
            if (!i_Dictionary.ContainsKey(i_Key))
            {
                i_Dictionary.Add(i_Key, i_Value);
            }
        }

        #endregion
    }
}
