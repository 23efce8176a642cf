using UnityEngine;

namespace DRAVATRO
{
    /// <summary>
    /// Base of every window opened through WindowManager. A window fades in through the Animator on
    /// its own object when it is created and fades out when it is closed: the trigger WindowIN (or
    /// WindowOUT) enters the state of the same name, whose clip ends with the animation event
    /// OnFadeInComplete (or OnFadeOutComplete). A window whose Animator has no such state (a blank
    /// animator, or none) completes the fade at once.
    /// Start and OnDestroy are left to the subclasses, which declare their own.
    /// </summary>
    public class BaseWindow : MonoBehaviour
    {
        /// <summary>
        /// Trigger and state name of the opening fade. Its clip calls OnFadeInComplete.
        /// </summary>
        public const string TRIGGER_OPEN = "WindowIN";
        /// <summary>
        /// Trigger and state name of the closing fade. Its clip calls OnFadeOutComplete.
        /// HUDWindow.AnimOUT sets the same trigger.
        /// </summary>
        public const string TRIGGER_CLOSE = "WindowOUT";

        /// <summary>
        /// Sort layer among the windows: higher layers draw on top. WindowManager reads it once,
        /// when the window is set up.
        /// </summary>
        [SerializeField]
        protected int m_Layer = 0;

        protected Animator m_Animator;

        /// <summary>
        /// Set when there is no opening state. The fade-in then completes on the first Update, once
        /// the subclass has finished its own Awake and Start.
        /// </summary>
        private bool m_FadeInPending;
        private bool m_IsClosing;
        private bool m_IsReleased;

        protected virtual void Awake()
        {
            m_Animator = GetComponent<Animator>();

            if (HasAnimatorState(TRIGGER_OPEN))
            {
                m_Animator.SetTrigger(TRIGGER_OPEN);
            }
            else
            {
                m_FadeInPending = true;
            }
        }

        protected virtual void Update()
        {
            if (m_FadeInPending)
            {
                m_FadeInPending = false;
                OnFadeInComplete();
            }
        }

        public int GetLayer()
        {
            return m_Layer;
        }

        /// <summary>
        /// Called by the animator (or at once without an opening state) when the window is fully
        /// shown.
        /// </summary>
        public virtual void OnFadeInComplete()
        {
            m_FadeInPending = false;
        }

        /// <summary>
        /// Called by the animator (or at once) when the window is fully hidden: the window is
        /// released from WindowManager and destroyed. Only the first call does anything.
        /// </summary>
        public virtual void OnFadeOutComplete()
        {
            if (m_IsReleased)
            {
                return;
            }

            m_IsReleased = true;
            m_FadeInPending = false;

            // A no-op when RemoveWindow has already taken the entry out of the list, and for a
            // window that WindowManager never opened (e.g. a loading screen placed in a scene).
            if (Singleton<WindowManager>.Exists())
            {
                Singleton<WindowManager>.Instance.FinalizeRemoveWindow(this);
            }

            WindowClosed();

            Destroy(gameObject);
        }

        /// <summary>
        /// Closes the window. With i_Immediate false the closing fade plays and the window is
        /// released when it ends; with i_Immediate true (or without a closing state) it is released
        /// at once. Further calls while closing are ignored, except an immediate one, which cuts
        /// the fade short.
        /// </summary>
        public void Close(bool i_Immediate)
        {
            if (m_IsReleased || (m_IsClosing && !i_Immediate))
            {
                return;
            }

            m_IsClosing = true;
            m_FadeInPending = false;

            if (!i_Immediate && HasAnimatorState(TRIGGER_CLOSE))
            {
                m_Animator.ResetTrigger(TRIGGER_OPEN);
                m_Animator.SetTrigger(TRIGGER_CLOSE);
            }
            else
            {
                OnFadeOutComplete();
            }
        }

        /// <summary>
        /// Called once when the window is released, just before it is destroyed.
        /// </summary>
        protected virtual void WindowClosed()
        {
        }

        private bool HasAnimatorState(string i_State)
        {
            return m_Animator != null && m_Animator.HasState(0, Animator.StringToHash(i_State));
        }
    }
}
