// Stand-in for UnityEngine.Component, Behaviour, MonoBehaviour (coroutines, Invoke) and ScriptableObject.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.m_Transform;

        internal override string GetName() => m_GameObject?.m_Name ?? m_Name;

        internal override void SetName(string i_Name)
        {
            if (m_GameObject is null)
            {
                base.SetName(i_Name);
                return;
            }
            m_GameObject.SetName(i_Name);
        }

        public string tag
        {
            get { return m_GameObject.tag; }
            set { m_GameObject.tag = value; }
        }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);

        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);

        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName);

        public void SendMessage(string methodName, object value) => m_GameObject.SendMessage(methodName, value);

        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);

        public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject.SendMessage(methodName, options);

        public void BroadcastMessage(string methodName) => m_GameObject.BroadcastMessage(methodName);

        public void BroadcastMessage(string methodName, SendMessageOptions options) => m_GameObject.BroadcastMessage(methodName, options);
    }

    public partial class Behaviour : Component
    {
        internal bool m_IsEnabled = true;
        internal bool m_IsAwake;
        internal bool m_IsStarted;
        internal bool m_IsEnabledSent;

        /// <summary>Setting it sends OnEnable/OnDisable when the object is active; a disabled behaviour gets no Start/Update.</summary>
        public bool enabled
        {
            get { return m_IsEnabled; }
            set
            {
                if (m_IsEnabled == value)
                {
                    return;
                }
                m_IsEnabled = value;
                if (m_Destroyed || m_GameObject is null)
                {
                    return;
                }
                if (value)
                {
                    UnityHost.WakeUp(this);
                }
                else
                {
                    UnityHost.Disable(this);
                }
            }
        }
    }

    public partial class MonoBehaviour : Behaviour
    {
        #region Coroutines
        public Coroutine StartCoroutine(IEnumerator routine) => Run(routine, null);

        /// <summary>By the name of a parameterless iterator method, private included.</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo l_M = UnityHost.FindMethod(GetType(), methodName);
            if (l_M == null || !typeof(IEnumerator).IsAssignableFrom(l_M.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started: no such method on " + GetType().Name + ".");
                return null;
            }
            return Run((IEnumerator)l_M.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null), methodName);
        }

        private Coroutine Run(IEnumerator i_Routine, string i_Name)
        {
            if (i_Routine == null)
            {
                throw new NullReferenceException("StartCoroutine: routine is null");
            }
            if (m_GameObject is null || !m_GameObject.m_InScene || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine l_C = new Coroutine(this, i_Routine, i_Name);
            UnityHost.s_Coroutines.Add(l_C);
            l_C.Step();
            return l_C;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.m_Owner, this))
            {
                routine.m_Done = true;
            }
        }

        public void StopCoroutine(IEnumerator routine) => StopWhere(c => c.m_Root == routine);

        public void StopCoroutine(string methodName) => StopWhere(c => c.m_MethodName == methodName);

        public void StopAllCoroutines() => StopWhere(c => true);

        private void StopWhere(Predicate<Coroutine> i_Match)
        {
            foreach (Coroutine l_C in UnityHost.s_Coroutines)
            {
                if (ReferenceEquals(l_C.m_Owner, this) && i_Match(l_C))
                {
                    l_C.m_Done = true;
                }
            }
        }
        #endregion

        #region Invoke
        /// <summary>Calls the named parameterless method (private included) after time seconds of scaled time.</summary>
        public void Invoke(string methodName, float time)
        {
            MethodInfo l_M = UnityHost.FindMethod(GetType(), methodName);
            if (l_M == null)
            {
                Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            UnityHost.s_Invokes.Add(new UnityHost.InvokeTimer
            {
                m_Owner = this, m_Name = methodName, m_Method = l_M, m_Due = Time.s_Time + Math.Max(0f, time), m_Frame = Time.frameCount,
            });
        }

        public void CancelInvoke() => UnityHost.s_Invokes.RemoveAll(t => ReferenceEquals(t.m_Owner, this));

        public void CancelInvoke(string methodName) => UnityHost.s_Invokes.RemoveAll(t => ReferenceEquals(t.m_Owner, this) && t.m_Name == methodName);
        #endregion
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>A new instance with Unity's serialized defaults, then Awake and OnEnable.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject l_S = (ScriptableObject)Activator.CreateInstance(type, true);
            Serializer.InitDefaults(l_S, 0);
            l_S.Wake();
            return l_S;
        }

        internal void Wake()
        {
            UnityHost.MagicMethods l_M = UnityHost.GetMagic(GetType());
            UnityHost.Call(this, l_M.Awake);
            UnityHost.Call(this, l_M.OnEnable);
        }
    }
}
