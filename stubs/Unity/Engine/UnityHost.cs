// Stand-in for Unity's player loop: frames, lifecycle messages, coroutines, Invoke timers, deferred Destroy, the text "screen".
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static partial class UnityHost
    {
        private static string s_ResourcesRoot;
        private static readonly object s_OutputLock = new object();
        internal static readonly List<GameObject> s_SceneObjects = new List<GameObject>();
        internal static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<InvokeTimer> s_Invokes = new List<InvokeTimer>();
        internal static readonly List<(Object m_Object, double m_Due)> s_PendingDestroy = new List<(Object, double)>();
        internal static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();
        internal static bool s_EndOfFrameReached;
        private static readonly Dictionary<Type, MagicMethods> s_Magic = new Dictionary<Type, MagicMethods>();
        private static readonly Dictionary<(Type, string), MethodInfo[]> s_Messages = new Dictionary<(Type, string), MethodInfo[]>();

        /// <summary>Folder holding the Resources JSON; by default the nearest "001_DRAVATRO/Resources" above the program or the current directory.</summary>
        public static string ResourcesRoot
        {
            get { return s_ResourcesRoot ??= FindResourcesRoot(); }
            set { s_ResourcesRoot = value; Resources.ClearCache(); }
        }

        /// <summary>Where the screen lines (texts, Debug.Log) are written.</summary>
        public static TextWriter Output { get; set; } = Console.Out;

        public static bool QuitRequested { get; set; }

        /// <summary>The scenes SceneManager loads by name, each creating its objects (set by the host).</summary>
        public static Dictionary<string, Action> Scenes { get; } = new Dictionary<string, Action>();

        /// <summary>Every exception logged (Debug.LogException and exceptions thrown by scripts the loop called), for tests.</summary>
        public static List<Exception> LoggedExceptions { get; } = new List<Exception>();

        /// <summary>Raised once per frame before Start/Update (collider overlap checks).</summary>
        public static event Action PhysicsStep;

        public static void PressKey(KeyCode i_Key) => Input.Press(i_Key);

        /// <summary>One frame: time, physics, Start, Update, coroutines and Invoke, LateUpdate, end-of-frame coroutines, Destroy, keys.</summary>
        public static void RunFrame(float i_DeltaTime)
        {
            Time.Advance(i_DeltaTime);
            Input.BeginFrame();
            s_EndOfFrameReached = false;
            foreach (AsyncOperation l_Op in s_Operations.ToArray())
            {
                l_Op.TryComplete();
            }
            try
            {
                // Physics is stepped here exactly once per frame, before Start and Update,
                // whatever i_DeltaTime is. Unity instead steps physics at a fixed timestep, zero
                // or more times per frame, and calls FixedUpdate each time. RunFrame never calls
                // FixedUpdate.
                PhysicsStep?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            for (int i = 0; i < s_Behaviours.Count; i++)
            {
                Behaviour l_B = s_Behaviours[i];
                if (!l_B.m_IsStarted && l_B.m_IsEnabledSent && !l_B.m_Destroyed)
                {
                    CallStart(l_B);
                }
            }
            RunPhase(m => m.Update);
            RunCoroutines(false);
            RunInvokes();
            RunPhase(m => m.LateUpdate);
            s_EndOfFrameReached = true;
            RunCoroutines(true);
            RunPendingDestroys();
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_SceneObjects.RemoveAll(g => g.m_Destroyed);
            Input.EndFrame();
        }

        /// <summary>Destroys every object at once (OnDisable/OnDestroy) and clears time, keys, timers and the Resources cache.</summary>
        public static void Reset()
        {
            DestroyAll();
            s_Behaviours.Clear();
            s_SceneObjects.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_PendingDestroy.Clear();
            s_Operations.Clear();
            Time.Reset();
            Input.Reset();
            Resources.ClearCache();
            LoggedExceptions.Clear();
            QuitRequested = false;
        }

        /// <summary>The application ends: OnApplicationQuit to every behaviour, then everything is destroyed.</summary>
        public static void Quit()
        {
            QuitRequested = true;
            foreach (Behaviour l_B in s_Behaviours.ToArray())
            {
                if (l_B.m_IsAwake && !l_B.m_Destroyed)
                {
                    Call(l_B, GetMagic(l_B.GetType()).OnApplicationQuit);
                }
            }
            DestroyAll();
        }

        /// <summary>"Root/Child/Obj" of a transform.</summary>
        public static string GetPath(Transform i_Transform)
        {
            string l_Path = i_Transform.gameObject.m_Name;
            for (Transform t = i_Transform.m_Parent; t is not null; t = t.m_Parent)
            {
                l_Path = t.gameObject.m_Name + "/" + l_Path;
            }
            return l_Path;
        }

        /// <summary>The text screen: prints "[path] text" when the text is visible (its object active in the scene, it enabled: OnEnable sent).</summary>
        public static void PrintText(Behaviour i_Source, string i_Text)
        {
            if (i_Source is null || !i_Source.m_IsEnabledSent)
            {
                return;
            }
            WriteLine("[" + GetPath(i_Source.transform) + "] " + i_Text);
        }

        internal static void WriteLine(string i_Line)
        {
            lock (s_OutputLock)
            {
                Output.WriteLine(i_Line);
                Output.Flush();
            }
        }

        private static string FindResourcesRoot()
        {
            foreach (string l_Start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                for (DirectoryInfo d = new DirectoryInfo(l_Start); d != null; d = d.Parent)
                {
                    string l_Candidate = Path.Combine(d.FullName, "001_DRAVATRO", "Resources");
                    if (Directory.Exists(l_Candidate))
                    {
                        return l_Candidate;
                    }
                }
            }
            return Path.Combine(Directory.GetCurrentDirectory(), "001_DRAVATRO", "Resources");
        }

        #region Lifecycle
        internal sealed class MagicMethods
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;
        }

        internal static MagicMethods GetMagic(Type i_Type)
        {
            if (!s_Magic.TryGetValue(i_Type, out MagicMethods l_M))
            {
                l_M = new MagicMethods
                {
                    Awake = FindMethod(i_Type, "Awake"), OnEnable = FindMethod(i_Type, "OnEnable"), Start = FindMethod(i_Type, "Start"),
                    Update = FindMethod(i_Type, "Update"), LateUpdate = FindMethod(i_Type, "LateUpdate"),
                    OnDisable = FindMethod(i_Type, "OnDisable"), OnDestroy = FindMethod(i_Type, "OnDestroy"),
                    OnApplicationQuit = FindMethod(i_Type, "OnApplicationQuit"),
                };
                s_Magic[i_Type] = l_M;
            }
            return l_M;
        }

        private static bool IsEngineBase(Type t) => t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component)
            || t == typeof(ScriptableObject) || t == typeof(Object) || t == typeof(object);

        /// <summary>A parameterless instance method by name, private included, the most derived first.</summary>
        internal static MethodInfo FindMethod(Type i_Type, string i_Name)
        {
            foreach (MethodInfo l_M in FindMessageMethods(i_Type, i_Name))
            {
                if (l_M.GetParameters().Length == 0)
                {
                    return l_M;
                }
            }
            return null;
        }

        /// <summary>Instance methods named i_Name on the type and its bases (below the engine base classes), overridden ones once.</summary>
        internal static MethodInfo[] FindMessageMethods(Type i_Type, string i_Name)
        {
            if (s_Messages.TryGetValue((i_Type, i_Name), out MethodInfo[] l_Found))
            {
                return l_Found;
            }
            List<MethodInfo> l_List = new List<MethodInfo>();
            for (Type t = i_Type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (MethodInfo l_M in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (l_M.Name == i_Name && !l_M.ContainsGenericParameters
                        && !l_List.Exists(m => m.GetBaseDefinition() == l_M.GetBaseDefinition()))
                    {
                        l_List.Add(l_M);
                    }
                }
            }
            l_Found = l_List.ToArray();
            s_Messages[(i_Type, i_Name)] = l_Found;
            return l_Found;
        }

        /// <summary>Calls a script method; an exception is logged as Unity does and the caller goes on.</summary>
        internal static object Call(object i_Target, MethodInfo i_Method, object[] i_Args = null)
        {
            if (i_Method == null)
            {
                return null;
            }
            try
            {
                return i_Method.Invoke(i_Target, BindingFlags.DoNotWrapExceptions, null, i_Args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        /// <summary>Awake (once) then OnEnable, when the behaviour's object is active in the scene.</summary>
        internal static void WakeUp(Behaviour i_B)
        {
            if (i_B.m_Destroyed || !i_B.gameObject.m_InScene || !i_B.gameObject.activeInHierarchy)
            {
                return;
            }
            MagicMethods l_M = GetMagic(i_B.GetType());
            if (!i_B.m_IsAwake)
            {
                i_B.m_IsAwake = true;
                Call(i_B, l_M.Awake);
            }
            if (i_B.m_IsEnabled && !i_B.m_IsEnabledSent && !i_B.m_Destroyed && i_B.gameObject.activeInHierarchy)
            {
                i_B.m_IsEnabledSent = true;
                Call(i_B, l_M.OnEnable);
            }
        }

        internal static void Disable(Behaviour i_B)
        {
            if (i_B.m_IsEnabledSent)
            {
                i_B.m_IsEnabledSent = false;
                Call(i_B, GetMagic(i_B.GetType()).OnDisable);
            }
        }

        private static void CallStart(Behaviour i_B)
        {
            i_B.m_IsStarted = true;
            if (Call(i_B, GetMagic(i_B.GetType()).Start) is System.Collections.IEnumerator l_Routine && i_B is MonoBehaviour l_Mono)
            {
                l_Mono.StartCoroutine(l_Routine);
            }
        }

        private static void RunPhase(Func<MagicMethods, MethodInfo> i_Pick)
        {
            int l_Count = s_Behaviours.Count;
            for (int i = 0; i < l_Count; i++)
            {
                Behaviour l_B = s_Behaviours[i];
                if (l_B.m_IsStarted && l_B.m_IsEnabledSent && !l_B.m_Destroyed)
                {
                    Call(l_B, i_Pick(GetMagic(l_B.GetType())));
                }
            }
        }

        /// <summary>The object's activeInHierarchy went from i_WasActive to its present value: wake or disable its subtree.</summary>
        internal static void ActivationChanged(GameObject i_Go, bool i_WasActive)
        {
            bool l_Now = i_Go.activeInHierarchy;
            if (i_Go.m_InScene && l_Now != i_WasActive)
            {
                SetTreeActive(i_Go, l_Now);
            }
        }

        private static void SetTreeActive(GameObject i_Go, bool i_Active)
        {
            foreach (Component l_C in i_Go.m_Components.ToArray())
            {
                if (l_C is Behaviour l_B)
                {
                    if (i_Active)
                    {
                        WakeUp(l_B);
                    }
                    else
                    {
                        Disable(l_B);
                        if (l_B is MonoBehaviour l_Mono)
                        {
                            l_Mono.StopAllCoroutines();
                        }
                    }
                }
            }
            foreach (Transform l_Child in i_Go.m_Transform.m_Children.ToArray())
            {
                if (l_Child.gameObject.m_ActiveSelf && l_Child.gameObject.activeInHierarchy == i_Active)
                {
                    SetTreeActive(l_Child.gameObject, i_Active);
                }
            }
        }
        #endregion

        #region Coroutines, Invoke, Destroy
        internal sealed class InvokeTimer
        {
            public MonoBehaviour m_Owner;
            public string m_Name;
            public MethodInfo m_Method;
            public double m_Due;
            public int m_Frame;
        }

        private static void RunCoroutines(bool i_EndOfFrame)
        {
            int l_Count = s_Coroutines.Count;
            for (int i = 0; i < l_Count; i++)
            {
                Coroutine l_C = s_Coroutines[i];
                if (!l_C.m_Done && l_C.IsReady(i_EndOfFrame))
                {
                    l_C.Step();
                }
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        private static void RunInvokes()
        {
            foreach (InvokeTimer l_T in s_Invokes.FindAll(t => t.m_Frame < Time.frameCount && Time.s_Time + 1e-5 >= t.m_Due))
            {
                if (s_Invokes.Remove(l_T) && !l_T.m_Owner.m_Destroyed)
                {
                    Call(l_T.m_Owner, l_T.m_Method);
                }
            }
        }

        internal static void ScheduleDestroy(Object i_Object, float i_Delay)
        {
            if (!(i_Object is null))
            {
                s_PendingDestroy.Add((i_Object, Time.s_Time + Math.Max(0f, i_Delay)));
            }
        }

        private static void RunPendingDestroys()
        {
            for (int l_Guard = 0; l_Guard < 100; l_Guard++)
            {
                List<Object> l_Due = new List<Object>();
                for (int i = 0; i < s_PendingDestroy.Count; i++)
                {
                    if (s_PendingDestroy[i].m_Due <= Time.s_Time + 1e-5)
                    {
                        l_Due.Add(s_PendingDestroy[i].m_Object);
                        s_PendingDestroy.RemoveAt(i--);
                    }
                }
                if (l_Due.Count == 0)
                {
                    return;
                }
                l_Due.ForEach(DestroyNow);
            }
        }

        internal static void DestroyNow(Object i_Object)
        {
            if (i_Object is null || i_Object.m_Destroyed)
            {
                return;
            }
            switch (i_Object)
            {
                case GameObject l_Go:
                    DestroyTree(l_Go);
                    break;
                case Transform:
                    Debug.LogError("Destroying the Transform component is not allowed; destroy the GameObject instead.");
                    break;
                case Component l_C:
                    if (l_C is Behaviour l_B)
                    {
                        Disable(l_B);
                        if (l_B.m_IsAwake)
                        {
                            Call(l_B, GetMagic(l_B.GetType()).OnDestroy);
                        }
                    }
                    l_C.m_Destroyed = true;
                    l_C.gameObject.m_Components.Remove(l_C);
                    break;
                case ScriptableObject l_S:
                    Call(l_S, GetMagic(l_S.GetType()).OnDisable);
                    Call(l_S, GetMagic(l_S.GetType()).OnDestroy);
                    l_S.m_Destroyed = true;
                    break;
                default:
                    i_Object.m_Destroyed = true;
                    break;
            }
        }

        private static void DestroyTree(GameObject i_Go)
        {
            GameObject[] l_All = Array.ConvertAll(i_Go.GetComponentsInChildren<Transform>(true), t => t.m_GameObject);
            foreach (GameObject l_G in l_All)
            {
                foreach (Component l_C in l_G.m_Components.ToArray())
                {
                    if (l_C is Behaviour l_B)
                    {
                        Disable(l_B);
                    }
                }
            }
            foreach (GameObject l_G in l_All)
            {
                foreach (Component l_C in l_G.m_Components.ToArray())
                {
                    if (l_C is Behaviour l_B && l_B.m_IsAwake && !l_B.m_Destroyed)
                    {
                        Call(l_B, GetMagic(l_B.GetType()).OnDestroy);
                    }
                }
            }
            foreach (GameObject l_G in l_All)
            {
                l_G.m_Destroyed = true;
                foreach (Component l_C in l_G.m_Components)
                {
                    l_C.m_Destroyed = true;
                }
            }
            i_Go.m_Transform.m_Parent?.m_Children.Remove(i_Go.m_Transform);
        }

        private static void DestroyAll()
        {
            for (int l_Guard = 0; l_Guard < 10; l_Guard++)
            {
                List<GameObject> l_Roots = s_SceneObjects.FindAll(g => !g.m_Destroyed && g.m_Transform.m_Parent is null);
                if (l_Roots.Count == 0)
                {
                    break;
                }
                foreach (GameObject l_Root in l_Roots)
                {
                    DestroyNow(l_Root);
                }
            }
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_SceneObjects.RemoveAll(g => g.m_Destroyed);
        }
        #endregion
    }
}
