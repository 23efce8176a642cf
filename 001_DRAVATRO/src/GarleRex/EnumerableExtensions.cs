using System;
using System.Collections.Generic;

namespace GarleRex
{
    public static class EnumerableExtensions
    {
        #region Public Methods

        /// <summary>
        /// Arrays have no ForEach of their own, unlike List.
        /// </summary>
        public static void ForEach<T>(this T[] i_Array, Action<T> i_Action)
        {
            for (int i = 0; i < i_Array.Length; ++i)
            {
                i_Action(i_Array[i]);
            }
        }

        // -----------------------------------------------------------------------
        /// <summary>
        /// Calls i_Action(item, i_Argument) for each item, so a method group can take an extra
        /// argument without a closure.
        /// </summary>
        public static void ForEach<T, TArg>(this IEnumerable<T> i_Items, Action<T, TArg> i_Action, TArg i_Argument)
        {
            foreach (T l_Item in i_Items)
            {
                i_Action(l_Item, i_Argument);
            }
        }

        // -----------------------------------------------------------------------
        /// <summary>
        /// Calls i_Action on each item for which i_Where is true.
        /// </summary>
        public static void ForAll<T>(this IEnumerable<T> i_Items, Func<T, bool> i_Where, Action<T> i_Action)
        {
            foreach (T l_Item in i_Items)
            {
                if (i_Where(l_Item))
                {
                    i_Action(l_Item);
                }
            }
        }

        // -----------------------------------------------------------------------
        public static void ForAll<T, TArg>(this IEnumerable<T> i_Items, Func<T, bool> i_Where, Action<T, TArg> i_Action, TArg i_Argument)
        {
            foreach (T l_Item in i_Items)
            {
                if (i_Where(l_Item))
                {
                    i_Action(l_Item, i_Argument);
                }
            }
        }

        // -----------------------------------------------------------------------
        /// <summary>
        /// Declared for arrays only: an IEnumerable version would be ambiguous with System.Linq in
        /// the files that import both.
        /// </summary>
        public static bool Any<T>(this T[] i_Array, Func<T, bool> i_Predicate)
        {
            for (int i = 0; i < i_Array.Length; ++i)
            {
                if (i_Predicate(i_Array[i]))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
