using UnityEngine;

namespace DRAVATRO.Window
{
    /// <summary>
    /// Called by WindowManager once the requested window is created, registered and sorted. The
    /// result is not used by WindowManager.
    /// </summary>
    public delegate bool WindowLoadedCallback();

    /// <summary>
    /// WindowManager's record of one open window.
    /// </summary>
    public class WindowInfo
    {
        public BaseWindow m_Window;
        public RectTransform m_Transform;
        public WindowID.ID m_ID;
        /// <summary>
        /// Sort layer: higher layers are drawn on top.
        /// </summary>
        public int m_Layer;
        /// <summary>
        /// Time.realtimeSinceStartup at creation; orders windows of equal layer.
        /// </summary>
        public float m_TimeCreated;
    }
}
