using System;
using System.Collections;
using UnityEngine;

namespace GarleRex
{
    public static class UnityExtensions
    {
        #region Public Methods

        /// <summary>
        /// Local position zero, local rotation identity, local scale one.
        /// </summary>
        public static void Reset(this Transform i_Transform)
        {
            i_Transform.localPosition = Vector3.zero;
            i_Transform.localRotation = Quaternion.identity;
            i_Transform.localScale = Vector3.one;
        }

        // -----------------------------------------------------------------------
        public static RectTransform GetRectTransform(this GameObject i_GameObject)
        {
            return i_GameObject.transform as RectTransform;
        }

        // -----------------------------------------------------------------------
        /// <summary>
        /// Clamps x and y into the rectangle.
        /// </summary>
        public static Vector2 Clamp(this Vector2 i_Vector, Rect i_Rect)
        {
            return new Vector2(Mathf.Clamp(i_Vector.x, i_Rect.xMin, i_Rect.xMax), Mathf.Clamp(i_Vector.y, i_Rect.yMin, i_Rect.yMax));
        }

        // -----------------------------------------------------------------------
        /// <summary>
        /// Calls the delegate after i_Delay seconds of scaled time, through a coroutine on the
        /// behaviour: it is dropped if the behaviour is destroyed or its object deactivated first.
        /// Unlike MonoBehaviour.Invoke(string, float), any delegate value works.
        /// </summary>
        public static void Invoke(this MonoBehaviour i_Behaviour, Action i_Action, float i_Delay)
        {
            i_Behaviour.StartCoroutine(InvokeDelayed(i_Action, i_Delay));
        }

        #endregion

        // #######################################################################
        #region Private Methods

        private static IEnumerator InvokeDelayed(Action i_Action, float i_Delay)
        {
            yield return new WaitForSeconds(i_Delay);

            if (i_Action != null)
            {
                i_Action();
            }
        }

        #endregion
    }
}
