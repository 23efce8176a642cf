using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using DRAVATRO.Window;

namespace DRAVATRO
{
    /// <summary>
    /// This class holds all the logic of the windows
    /// </summary>
    public class WindowManager : Singleton<WindowManager>
    {
        /// <summary>
        /// Property of the windows canvas
        /// </summary>
        public RectTransform CanvasRect
        {
            get { return m_WindowRoot.GetComponent<RectTransform>(); }
        }

        /// <summary>
        /// Propery of the window camera
        /// </summary>
        public Camera UICamera
        {
            get { return m_Camera; }
        }

        /// <summary>
        /// Dictionary with the window name and layer as the key. 
        /// wich holds all the callbacks functions for when the window is loaded
        /// </summary>
        private Dictionary<string, WindowLoadedCallback> m_LoadedCallbacks = new Dictionary<string, WindowLoadedCallback>();

        /// <summary>
        /// List wich holds all the windows
        /// </summary>
        private List<WindowInfo> m_WindowsList = new List<WindowInfo>();

        /// <summary>
        /// Number of windows
        /// </summary>
        int m_NbWindows;
        /// <summary>
        /// Transform for the windows root
        /// </summary>
        Transform m_WindowRoot;
        /// <summary>
        /// Storing all the resources
        /// </summary>
        WindowInfos m_WindowInfos;
        /// <summary>
        /// Camera wich has the windows
        /// </summary>
        Camera m_Camera;

        /// <summary>
        /// Load in memory at awake
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            // AddWindow dereferences this asset, so it must exist at "Windows/WindowInfos" before
            // any window is requested.
            m_WindowInfos = Resources.Load<WindowInfos>("Windows/WindowInfos");

            GameObject rootObj = Resources.Load<GameObject>("Windows");

            // Without the "Windows" prefab, m_WindowRoot and m_Camera stay null, and CanvasRect
            // and window setup then fail.
            if (rootObj != null)
            {
                GameObject rootObjInstance = (GameObject)GameObject.Instantiate(rootObj);
                rootObjInstance.name = rootObj.name;
                // The root outlives scene loads, so windows opened under it stay open across scene
                // changes.
                GameObject.DontDestroyOnLoad(rootObjInstance);
                m_WindowRoot = rootObjInstance.GetComponent<RectTransform>();
                m_Camera = m_WindowRoot.GetComponentInChildren<Camera>();
            }
        }

        private void Start()
        {
        }

        void Update()
        {
        }

        /// <summary>
        /// Add a window with the specific id and optional callback
        /// </summary>
        /// <param name="i_ID"></param>
        /// <param name="i_WindowLoaded"></param>
        public void AddWindow(WindowID.ID i_ID, WindowLoadedCallback i_WindowLoaded = null)
        {
            // This overload opens a window only if no instance of this id is open. The layer
            // overload below always opens a new instance.
            if (Singleton<WindowManager>.Instance.GetWindow(i_ID) == null)
            {
                AddWindow(i_ID, -1, i_WindowLoaded);
            }
        }

        /// <summary>
        /// Add a window with the specific id and optional layer and callback
        /// </summary>
        /// <param name="i_ID"></param>
        /// <param name="i_Layer"></param>
        /// <param name="i_WindowLoaded"></param>
        public void AddWindow(WindowID.ID i_ID, int i_Layer, WindowLoadedCallback i_WindowLoaded = null)
        {

            // The key is "id;layer;counter", e.g. id 3, layer -1 on the third request gives
            // "3;-1;2". The counter keeps each key unique, so two pending requests for the same
            // window never collide in m_LoadedCallbacks.Add.
            string loadKey = (int)i_ID + ";" + i_Layer + ";" + m_NbWindows++;

            if (i_WindowLoaded != null)
            {
                m_LoadedCallbacks.Add(loadKey, i_WindowLoaded);
            }

            // The load is synchronous, so the callback has run by the time AddWindow returns.
            GetResourceCallback(loadKey, m_WindowInfos.GetWindow(i_ID));
        }

        /// <summary>
        /// Remove an intance of a window
        /// </summary>
        /// <param name="i_Window"></param>
        public void RemoveWindow(BaseWindow i_Window)
        {
            // A window that is not in the list gives a null info, and nothing happens.
            RemoveWindowInternal(GetWindowInfo(i_Window));
        }

        /// <summary>
        /// Remove the first instance of this window
        /// </summary>
        /// <param name="i_ID"></param>
        public void RemoveWindow(WindowID.ID i_ID)
        {
            // The lookup scans from the end of the sorted list, so this closes the topmost
            // instance (highest layer, newest).
            RemoveWindowInternal(GetWindowInfo(i_ID));
        }

        /// <summary>
        /// Remove all windows with this ID
        /// </summary>
        /// <param name="i_ID"></param>
        public void RemoveWindows(WindowID.ID i_ID)
        {
            RemoveWindowsInternal(GetWindowInfos(i_ID));
        }

        /// <summary>
        /// Called by the animator of the window, release the window
        /// </summary>
        /// <param name="i_Window"></param>
        public void FinalizeRemoveWindow(BaseWindow i_Window)
        {
            // This is a no-op when RemoveWindow has already taken the entry out of the list.
            for (int i = m_WindowsList.Count - 1; i >= 0; i--)
            {
                if (m_WindowsList[i].m_Window == i_Window)
                {
                    m_WindowsList.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Get the first instance of a window
        /// </summary>
        /// <param name="i_ID"></param>
        /// <returns></returns>
        public BaseWindow GetWindow(WindowID.ID i_ID)
        {
            WindowInfo info = GetWindowInfo(i_ID);
            return info != null ? info.m_Window : null;
        }

        public T GetWindow<T>() where T : BaseWindow
        {
             // Find scans from the start, so this returns the lowest or oldest window, unlike
             // GetWindow(id). Subclasses of T also match.
             WindowInfo info = m_WindowsList.Find(windowInfo => windowInfo.m_Window is T);
            return info == null ? null : (T)info.m_Window;
        }

        /// <summary>
        /// Get all the instances of a window
        /// </summary>
        /// <param name="i_ID"></param>
        /// <returns></returns>
        public BaseWindow[] GetWindows(WindowID.ID i_ID)
        {
            return GetWindowsInternal(i_ID);
        }

        /// <summary>
        /// Get all the windows instance (RELEASE)
        /// </summary>
        /// <returns></returns>
        public BaseWindow[] GetAllWindows()
        {
            BaseWindow[] windows = new BaseWindow[m_WindowsList.Count];

            for (int i = 0; i < m_WindowsList.Count; i++)
            {
                windows[i] = m_WindowsList[i].m_Window;
            }

            return windows;
        }

        /// <summary>
        /// Get all the ids of the currently alive windows (DEBUG)
        /// </summary>
        /// <returns></returns>
        public WindowID.ID[] GetAllWindowIDs()
        {
            WindowID.ID[] window_ids = new WindowID.ID[m_WindowsList.Count];

            for (int i = 0; i < m_WindowsList.Count; i++)
            {
                window_ids[i] = m_WindowsList[i].m_ID;
            }

            return window_ids;
        }

        /// <summary>
        /// Set layer of the window, all the windows will be updated
        /// </summary>
        /// <param name="i_Window"></param>
        /// <param name="i_Layer"></param>
        public void SetLayer(BaseWindow i_Window, int i_Layer)
        {
            SetLayerInternal(GetWindowInfo(i_Window), i_Layer);
        }


        /// <summary>
        /// Set layer of the window, all the windows will be updated
        /// </summary>
        /// <param name="i_ID"></param>
        /// <param name="i_Layer"></param>
        public void SetLayer(WindowID.ID i_ID, int i_Layer)
        {
            SetLayerInternal(GetWindowInfo(i_ID), i_Layer);
        }

        private void SetLayerInternal(WindowInfo i_Info, int i_Layer)
        {
            // The window must be open: a missing window gives a null info, and this line throws.
            i_Info.m_Layer = i_Layer;
            UpdateLayers();
        }

        private BaseWindow[] GetWindowsInternal(WindowID.ID i_ID)
        {
            List<WindowInfo> infos = GetWindowInfos(i_ID);
            BaseWindow[] windows = new BaseWindow[infos.Count];

            for (int i = 0; i < infos.Count; i++)
            {
                windows[i] = infos[i].m_Window;
            }

            return windows;
        }

        private void RemoveWindowInternal(WindowInfo i_Info)
        {
            if (i_Info != null)
            {
                // The entry leaves the list at once, before any closing animation ends.
                i_Info.m_Window.Close(false);
                m_WindowsList.Remove(i_Info);
            }
        }

        private void RemoveWindowsInternal(List<WindowInfo> i_Infos)
        {
            for (int i = i_Infos.Count - 1; i >= 0; i--)
            {
                i_Infos[i].m_Window.Close(false);
                m_WindowsList.Remove(i_Infos[i]);
            }
        }

        private WindowInfo GetWindowInfo(BaseWindow i_Window)
        {
            for (int i = m_WindowsList.Count - 1; i >= 0; i--)
            {
                if (m_WindowsList[i].m_Window == i_Window)
                {
                    return m_WindowsList[i];
                }
            }

            return null;
        }

        private WindowInfo GetWindowInfo(WindowID.ID i_ID)
        {
            for (int i = m_WindowsList.Count - 1; i >= 0; i--)
            {
                if (m_WindowsList[i].m_ID == i_ID)
                {
                    return m_WindowsList[i];
                }
            }
            return null;
        }

        private List<WindowInfo> GetWindowInfos(WindowID.ID i_ID)
        {
            List<WindowInfo> infos = new List<WindowInfo>();
            // Walking backwards returns matches topmost first.
            for (int i = m_WindowsList.Count - 1; i >= 0; i--)
            {
                if (m_WindowsList[i].m_ID == i_ID)
                {
                    infos.Add(m_WindowsList[i]);
                }
            }

            return infos;
        }

        private void GetResourceCallback(string i_LoadID, UnityEngine.Object i_Ressource)
        {
            string[] keys = i_LoadID.Split(';');

            int id = int.Parse(keys[0]);
            int layer = int.Parse(keys[1]);

            // If the resource is missing, no window is created and the callback is not invoked.
            if (i_Ressource != null)
            {
                GameObject obj = (GameObject)GameObject.Instantiate(i_Ressource);
                obj.name = i_Ressource.name;
                SetupWindow(obj, (WindowID.ID)id, layer);

                // The callback runs after the window is registered and sorted, so it can already
                // find the window through GetWindow.
                if (m_LoadedCallbacks.ContainsKey(i_LoadID))
                {
                    m_LoadedCallbacks[i_LoadID].Invoke();
                    m_LoadedCallbacks.Remove(i_LoadID);
                }
            }
        }

        private void SetupWindow(GameObject i_Obj, WindowID.ID i_ID, int i_Layer)
        {
            WindowInfo windowInfo = new WindowInfo();
            windowInfo.m_Window = i_Obj.GetComponent<BaseWindow>();
            windowInfo.m_Transform = i_Obj.GetComponent<RectTransform>();
            windowInfo.m_ID = i_ID;
            // A layer of -1 (the id overload) keeps the prefab's own layer.
            windowInfo.m_Layer = i_Layer == -1 ? windowInfo.m_Window.GetLayer() : i_Layer;
            // Real time is unaffected by timeScale, so it orders windows with equal layers even
            // while the game is paused.
            windowInfo.m_TimeCreated = Time.realtimeSinceStartup;

            m_WindowsList.Add(windowInfo);
            // SetParent keeps the world transform, so the offsets and scale are reset below to
            // undo what the prefab and canvas scale left.
            windowInfo.m_Transform.SetParent(m_WindowRoot);

            windowInfo.m_Transform.anchoredPosition = Vector2.zero;
            windowInfo.m_Transform.sizeDelta = Vector2.zero;
            windowInfo.m_Transform.localScale = Vector3.one;

            UpdateLayers();
        }

        private void UpdateLayers()
        {
            // In UGUI a later sibling draws on top, so after sorting, higher layers and then newer
            // windows render above the others.
            m_WindowsList.Sort(SortWindows);

            for (int i = 0; i < m_WindowsList.Count; i++)
            {
                m_WindowsList[i].m_Transform.SetSiblingIndex(i);
            }
        }

        private int SortWindows(WindowInfo i_A, WindowInfo i_B)
        {
            int lValue = 0;

            lValue = i_A.m_Layer - i_B.m_Layer;
            if (lValue != 0)
            {
                return lValue;
            }

            // Mathf.Sign returns 1 for zero, so two windows with equal creation times never
            // compare as equal.
            return (int)Mathf.Sign(i_A.m_TimeCreated - i_B.m_TimeCreated);
        }
    }
}
