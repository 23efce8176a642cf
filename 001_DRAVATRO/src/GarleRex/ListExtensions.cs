using System;
using System.Collections.Generic;

namespace GarleRex
{
    public static class ListExtensions
    {
        #region Public Methods

        /// <summary>
        /// Removes the items for which i_Predicate(item, i_Argument) is true and returns how many
        /// were removed.
        /// </summary>
        public static int RemoveAll<T, TArg>(this List<T> i_List, Func<T, TArg, bool> i_Predicate, TArg i_Argument)
        {
            return i_List.RemoveAll(l_Item => i_Predicate(l_Item, i_Argument));
        }

        // -----------------------------------------------------------------------
        /// <summary>
        /// The first item for which i_Predicate(item, i_Argument) is true, or default.
        /// </summary>
        public static T Find<T, TArg>(this List<T> i_List, Func<T, TArg, bool> i_Predicate, TArg i_Argument)
        {
            int l_Index = FindIndex(i_List, i_Predicate, i_Argument);
            return l_Index < 0 ? default(T) : i_List[l_Index];
        }

        // -----------------------------------------------------------------------
        /// <summary>
        /// The index of the first item for which i_Predicate(item, i_Argument) is true, or -1.
        /// </summary>
        public static int FindIndex<T, TArg>(this List<T> i_List, Func<T, TArg, bool> i_Predicate, TArg i_Argument)
        {
            for (int i = 0; i < i_List.Count; ++i)
            {
                if (i_Predicate(i_List[i], i_Argument))
                {
                    return i;
                }
            }

            return -1;
        }

        // -----------------------------------------------------------------------
        /// <summary>
        /// A uniformly picked item (UnityEngine.Random), or default for an empty list.
        /// </summary>
        public static T Random<T>(this IList<T> i_List)
        {
            if (i_List.Count == 0)
            {
                return default(T);
            }

            return i_List[UnityEngine.Random.Range(0, i_List.Count)];
        }

        // -----------------------------------------------------------------------
        /// <summary>
        /// Clears i_Buffer, fills it with the items from i_From up to i_To, both included, and
        /// returns it. A missing i_From starts at the first item; a missing i_To runs to the last;
        /// i_To before i_From gives an empty range.
        /// </summary>
        public static List<T> GetRange<T>(this List<T> i_List, T i_From, T i_To, List<T> i_Buffer)
        {
            i_Buffer.Clear();

            int l_Start = Math.Max(i_List.IndexOf(i_From), 0);
            int l_End = i_List.IndexOf(i_To);
            if (l_End < 0)
            {
                l_End = i_List.Count - 1;
            }

            for (int i = l_Start; i <= l_End; ++i)
            {
                i_Buffer.Add(i_List[i]);
            }

            return i_Buffer;
        }

        #endregion
    }
}
