// Stand-in for UnityEngine.Camera, CameraClearFlags and Screen (nothing is drawn; projection is plain pinhole maths).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4,
    }

    public static partial class Screen
    {
        /// <summary>
        /// The screen size is fixed here at 1920 by 1080, unlike Unity, where it follows the actual
        /// window or display, so WorldToScreenPoint and ViewportToScreenPoint always map to this
        /// size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public partial class Camera : Behaviour
    {
        private static readonly List<Camera> s_Enabled = new List<Camera>();

        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private Color m_BackGroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        [SerializeField] private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;

        /// <summary>The first enabled camera whose GameObject is tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera l_Camera in s_Enabled)
                {
                    if (l_Camera != null && l_Camera.gameObject.tag == "MainCamera")
                    {
                        return l_Camera;
                    }
                }
                return null;
            }
        }

        public float fieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = value; }
        }

        public Color backgroundColor
        {
            get { return m_BackGroundColor; }
            set { m_BackGroundColor = value; }
        }

        public CameraClearFlags clearFlags
        {
            get { return m_ClearFlags; }
            set { m_ClearFlags = value; }
        }

        /// <summary>Screen pixels (origin bottom left); z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 l_Local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float l_TanY = MathF.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            float l_TanX = l_TanY * Screen.width / Screen.height;
            float l_Depth = Math.Abs(l_Local.z) < 1E-06f ? 1E-06f : l_Local.z;
            float l_X = (l_Local.x / (l_Depth * l_TanX) * 0.5f + 0.5f) * Screen.width;
            float l_Y = (l_Local.y / (l_Depth * l_TanY) * 0.5f + 0.5f) * Screen.height;
            return new Vector3(l_X, l_Y, l_Local.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
        }

        private void OnEnable()
        {
            s_Enabled.Add(this);
        }

        private void OnDisable()
        {
            s_Enabled.Remove(this);
        }
    }
}
