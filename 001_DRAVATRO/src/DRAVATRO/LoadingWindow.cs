using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace DRAVATRO
{
    /// <summary>
    /// Black screen put over everything during loads and transitions. EnableBG shows it at once,
    /// FadeIn fades it from clear to black. It also runs the loading operations queued by other
    /// code (e.g. a scene load), one coroutine each.
    /// </summary>
    public class LoadingWindow : BaseWindow
    {
        public delegate IEnumerator LoadingOperation();

        /// <summary>
        /// Operations waiting to run. Whichever loading window is up starts every queued operation
        /// as a coroutine on its next Update and clears the queue.
        /// </summary>
        public static LoadingOperation m_LoadingOperations;

        /// <summary>
        /// True from the moment a loading window is created. The code that removes the window
        /// clears it.
        /// </summary>
        public static bool m_IsActive;

        /// <summary>
        /// The black background; its alpha is driven here.
        /// </summary>
        public Image m_Background;

        /// <summary>
        /// Seconds of unscaled time for FadeIn to reach full black.
        /// </summary>
        public float m_FadeInDuration = 1f;

        /// <summary>
        /// Elapsed time of the running fade, or -1 when no fade runs.
        /// </summary>
        private float m_FadeTime = -1f;

        protected override void Awake()
        {
            base.Awake();

            m_IsActive = true;
        }

        protected override void Update()
        {
            base.Update();

            RunLoadingOperations();

            if (m_FadeTime >= 0f)
            {
                // Unscaled, so the fade also runs while the game is paused.
                m_FadeTime += Time.unscaledDeltaTime;

                float l_Alpha = m_FadeInDuration > 0f ? Mathf.Clamp01(m_FadeTime / m_FadeInDuration) : 1f;
                SetBackgroundAlpha(l_Alpha);

                if (l_Alpha >= 1f)
                {
                    m_FadeTime = -1f;
                }
            }
        }

        /// <summary>
        /// Shows the black background at once.
        /// </summary>
        public void EnableBG()
        {
            m_FadeTime = -1f;
            SetBackgroundAlpha(1f);
        }

        /// <summary>
        /// Fades the screen to black, starting from clear.
        /// </summary>
        public void FadeIn()
        {
            m_FadeTime = 0f;
            SetBackgroundAlpha(0f);
        }

        private void SetBackgroundAlpha(float i_Alpha)
        {
            if (m_Background == null)
            {
                return;
            }

            m_Background.enabled = true;
            Color l_Color = m_Background.color;
            l_Color.a = i_Alpha;
            m_Background.color = l_Color;
        }

        private void RunLoadingOperations()
        {
            if (m_LoadingOperations == null)
            {
                return;
            }

            // Invoking the multicast delegate would only return the last IEnumerator, so each
            // operation is started on its own. The queue is cleared first, so an operation may
            // queue another.
            Delegate[] l_Operations = m_LoadingOperations.GetInvocationList();
            m_LoadingOperations = null;

            for (int i = 0; i < l_Operations.Length; i++)
            {
                IEnumerator l_Routine = ((LoadingOperation)l_Operations[i])();
                if (l_Routine != null)
                {
                    StartCoroutine(l_Routine);
                }
            }
        }
    }
}
