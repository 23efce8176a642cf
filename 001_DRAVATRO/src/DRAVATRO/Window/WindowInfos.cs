using System;
using System.Collections.Generic;
using UnityEngine;

namespace DRAVATRO.Window
{
    /// <summary>
    /// Asset (Resources/Windows/WindowInfos) that gives the prefab of each window id.
    /// </summary>
    public class WindowInfos : ScriptableObject
    {
        [Serializable]
        public class WindowResource
        {
            public WindowID.ID m_ID;
            public GameObject m_Prefab;
        }

        public List<WindowResource> m_Windows = new List<WindowResource>();

        /// <summary>
        /// The prefab of the first entry with this id, or null when the id has none.
        /// </summary>
        public GameObject GetWindow(WindowID.ID i_ID)
        {
            for (int i = 0; i < m_Windows.Count; i++)
            {
                if (m_Windows[i] != null && m_Windows[i].m_ID == i_ID)
                {
                    return m_Windows[i].m_Prefab;
                }
            }

            return null;
        }
    }
}
