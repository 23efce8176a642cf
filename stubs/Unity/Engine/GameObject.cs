// Stand-in for UnityEngine.GameObject: active flags, tag, components (look-up, AddComponent), messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_InScene;
        internal bool m_DontDestroyOnLoad;
        private string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true, false)
        {
        }

        /// <summary>A scene object is updated and found; one outside (a loaded prefab asset) never is.</summary>
        internal GameObject(string i_Name, bool i_InScene, bool i_Rect)
        {
            m_Name = i_Name ?? "";
            m_InScene = i_InScene;
            m_Transform = i_Rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (i_InScene)
            {
                UnityHost.s_SceneObjects.Add(this);
            }
        }

        public Transform transform => m_Transform;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t is not null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Any string is stored as the tag here, with null stored as "Untagged"; Unity accepts only
        /// tags defined in the project's tag list.
        /// </summary>
        public string tag
        {
            get { return m_Tag; }
            set { m_Tag = value ?? "Untagged"; }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed)
            {
                return;
            }
            bool l_Was = activeInHierarchy;
            m_ActiveSelf = value;
            UnityHost.ActivationChanged(this, l_Was);
        }

        /// <summary>The first active scene object with the tag, or null.</summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that no active object carries gives null here whether or not the tag is
            // defined; Unity throws a UnityException for a tag that is not defined.
            foreach (GameObject l_Go in UnityHost.s_SceneObjects)
            {
                if (!l_Go.m_Destroyed && l_Go.m_Tag == tag && l_Go.activeInHierarchy)
                {
                    return l_Go;
                }
            }
            return null;
        }

        #region Components
        public T GetComponent<T>()
        {
            T[] l_First = OfType<T>(m_Components, true);
            return l_First.Length > 0 ? l_First[0] : default;
        }

        public Component GetComponent(Type type) => m_Components.Find(c => type.IsInstanceOfType(c));

        public T[] GetComponents<T>() => OfType<T>(m_Components, false);

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] l_All = GetComponentsInChildren<T>(includeInactive);
            return l_All.Length > 0 ? l_All[0] : default;
        }

        /// <summary>Self and descendants, depth first; inactive objects only with includeInactive.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<Component> l_List = new List<Component>();
            CollectInChildren(this, includeInactive, l_List);
            return OfType<T>(l_List, false);
        }

        private static T[] OfType<T>(List<Component> i_List, bool i_FirstOnly)
        {
            List<T> l_Found = new List<T>();
            foreach (Component l_C in i_List)
            {
                if (l_C is T l_T)
                {
                    l_Found.Add(l_T);
                    if (i_FirstOnly)
                    {
                        break;
                    }
                }
            }
            return l_Found.ToArray();
        }

        private static void CollectInChildren(GameObject i_Go, bool i_IncludeInactive, List<Component> o_List)
        {
            if (!i_IncludeInactive && !i_Go.activeInHierarchy)
            {
                return;
            }
            o_List.AddRange(i_Go.m_Components);
            foreach (Transform l_Child in i_Go.m_Transform.m_Children)
            {
                CollectInChildren(l_Child.m_GameObject, i_IncludeInactive, o_List);
            }
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            T[] l_All = GetComponentsInParent<T>(includeInactive);
            return l_All.Length > 0 ? l_All[0] : default;
        }

        /// <summary>Self and ancestors, nearest first; inactive objects only with includeInactive.</summary>
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            List<Component> l_List = new List<Component>();
            for (Transform t = m_Transform; t is not null; t = t.m_Parent)
            {
                if (includeInactive || t.m_GameObject.activeInHierarchy)
                {
                    l_List.AddRange(t.m_GameObject.m_Components);
                }
            }
            return OfType<T>(l_List, false);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds the component ([RequireComponent] ones first), gives blank placeholders, then Awake/OnEnable if active in the scene.</summary>
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return componentType.IsInstanceOfType(m_Transform) ? m_Transform : null;
            }
            AddRequired(componentType);
            Component l_C = AddComponentRaw(componentType);
            Serializer.InitNewComponent(l_C);
            if (l_C is Behaviour l_B)
            {
                UnityHost.WakeUp(l_B);
            }
            return l_C;
        }

        internal void AddRequired(Type i_Type)
        {
            // Only each attribute's first type (m_Type0) is added here; Unity's RequireComponent
            // can name up to three types and adds each one that is missing.
            foreach (RequireComponent l_Req in i_Type.GetCustomAttributes<RequireComponent>(true))
            {
                if (l_Req.m_Type0 != null && GetComponent(l_Req.m_Type0) == null)
                {
                    AddComponent(l_Req.m_Type0);
                }
            }
        }

        /// <summary>Creates and attaches the component only (no defaults, no lifecycle).</summary>
        internal Component AddComponentRaw(Type i_Type)
        {
            if (!typeof(Component).IsAssignableFrom(i_Type) || i_Type.IsAbstract)
            {
                throw new ArgumentException("AddComponent: " + i_Type.FullName + " is not a non-abstract Component type.");
            }
            Component l_C = (Component)Activator.CreateInstance(i_Type, true);
            l_C.m_GameObject = this;
            m_Components.Add(l_C);
            if (m_InScene && l_C is Behaviour l_B)
            {
                UnityHost.s_Behaviours.Add(l_B);
            }
            return l_C;
        }
        #endregion

        #region Messages
        public void SendMessage(string methodName) => Send(methodName, null, false, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, object value) => Send(methodName, value, true, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, object value, SendMessageOptions options) => Send(methodName, value, true, options);

        public void SendMessage(string methodName, SendMessageOptions options) => Send(methodName, null, false, options);

        public void BroadcastMessage(string methodName) => Broadcast(methodName, null, false, SendMessageOptions.RequireReceiver);

        public void BroadcastMessage(string methodName, SendMessageOptions options) => Broadcast(methodName, null, false, options);

        private void Broadcast(string i_Name, object i_Value, bool i_HasValue, SendMessageOptions i_Options)
        {
            List<Component> l_All = new List<Component>();
            CollectInChildren(this, true, l_All);
            if (!Deliver(l_All, i_Name, i_Value, i_HasValue) && i_Options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + i_Name + " has no receiver!");
            }
        }

        private void Send(string i_Name, object i_Value, bool i_HasValue, SendMessageOptions i_Options)
        {
            if (!Deliver(new List<Component>(m_Components), i_Name, i_Value, i_HasValue) && i_Options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + i_Name + " has no receiver!");
            }
        }

        /// <summary>Calls the named method (private included) on each MonoBehaviour: the one-parameter form taking the value, else the parameterless one.</summary>
        private static bool Deliver(List<Component> i_Targets, string i_Name, object i_Value, bool i_HasValue)
        {
            bool l_Received = false;
            foreach (Component l_C in i_Targets)
            {
                if (!(l_C is MonoBehaviour) || l_C.m_Destroyed)
                {
                    continue;
                }
                MethodInfo l_Pick = null;
                MethodInfo l_NoArg = null;
                foreach (MethodInfo l_M in UnityHost.FindMessageMethods(l_C.GetType(), i_Name))
                {
                    ParameterInfo[] l_P = l_M.GetParameters();
                    if (l_P.Length == 0)
                    {
                        l_NoArg ??= l_M;
                    }
                    else if (l_P.Length == 1 && l_Pick == null && i_HasValue
                        && (i_Value == null ? !l_P[0].ParameterType.IsValueType : l_P[0].ParameterType.IsInstanceOfType(i_Value)))
                    {
                        l_Pick = l_M;
                    }
                }
                if (l_Pick != null)
                {
                    l_Received = true;
                    UnityHost.Call(l_C, l_Pick, new[] { i_Value });
                }
                else if (l_NoArg != null)
                {
                    l_Received = true;
                    UnityHost.Call(l_C, l_NoArg);
                }
            }
            return l_Received;
        }
        #endregion
    }
}
