// Stand-in for UnityEngine.Object: Unity's null semantics (a destroyed object == null), name, Instantiate, Destroy, FindObjectOfType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Object
    {
        private static int s_NextId;
        internal string m_Name = "";
        internal bool m_Destroyed;
        private int m_InstanceId = ++s_NextId;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() => m_Name;

        internal virtual void SetName(string i_Name) => m_Name = i_Name ?? "";

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public override bool Equals(object i_Other)
        {
            if (i_Other != null && !(i_Other is Object))
            {
                return false;
            }
            return this == (Object)i_Other;
        }

        public override int GetHashCode() => m_InstanceId;

        public static bool operator ==(Object i_A, Object i_B)
        {
            bool l_ANull = i_A is null || i_A.m_Destroyed;
            bool l_BNull = i_B is null || i_B.m_Destroyed;
            if (l_ANull || l_BNull)
            {
                return l_ANull && l_BNull;
            }
            return ReferenceEquals(i_A, i_B);
        }

        public static bool operator !=(Object i_A, Object i_B) => !(i_A == i_B);

        public static implicit operator bool(Object i_Object) => !(i_Object is null) && !i_Object.m_Destroyed;

        #region Instantiate
        public static Object Instantiate(Object original) => Serializer.Instantiate(original, null, null, null);

        public static Object Instantiate(Object original, Transform parent) => Serializer.Instantiate(original, parent, null, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Serializer.Instantiate(original, null, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Serializer.Instantiate(original, null, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Serializer.Instantiate(original, parent, null, null);

        internal Object ShallowCopy()
        {
            Object l_Copy = (Object)MemberwiseClone();
            l_Copy.m_InstanceId = ++s_NextId;
            l_Copy.m_Destroyed = false;
            return l_Copy;
        }
        #endregion

        #region Destroy and find
        /// <summary>Destroyed at the end of the frame (or after t seconds of scaled time).</summary>
        public static void Destroy(Object obj, float t = 0f) => UnityHost.ScheduleDestroy(obj, t);

        /// <summary>The object's root stays when a scene is loaded (SceneManager.LoadSceneAsync).</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            Transform l_Root = (target as GameObject ?? ((Component)target).gameObject).m_Transform;
            // A child's root is marked here without any message; Unity warns that
            // DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.
            while (l_Root.m_Parent is not null)
            {
                l_Root = l_Root.m_Parent;
            }
            l_Root.m_GameObject.m_DontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type)
        {
            Object[] l_All = FindObjectsOfType(type);
            return l_All.Length > 0 ? l_All[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);

        /// <summary>Objects (or components) of the type on active scene objects, in creation order.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> l_Found = new List<Object>();
            foreach (GameObject l_Go in UnityHost.s_SceneObjects.ToArray())
            {
                if (l_Go.m_Destroyed || !l_Go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(l_Go))
                {
                    l_Found.Add(l_Go);
                }
                foreach (Component l_C in l_Go.m_Components)
                {
                    if (type.IsInstanceOfType(l_C))
                    {
                        l_Found.Add(l_C);
                    }
                }
            }
            return l_Found.ToArray();
        }
        #endregion
    }
}
