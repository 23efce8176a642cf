// Stand-in for Unity's global services: Time, Input (+KeyCode, Touch), Debug, Application, SceneManager.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>Simulated clock: advanced only by UnityHost.RunFrame.</summary>
    public partial class Time
    {
        internal static double s_Time;
        internal static double s_Unscaled;
        private static float s_TimeScale = 1f;

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float time => (float)s_Time;

        /// <summary>
        /// In Unity this is real wall-clock time since startup. Here it is only the sum of the
        /// unscaled steps passed to Advance.
        /// </summary>
        public static float realtimeSinceStartup => (float)s_Unscaled;

        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = Math.Max(0f, value); }
        }

        internal static void Advance(float i_Delta)
        {
            frameCount++;
            unscaledDeltaTime = i_Delta;
            // Unity caps deltaTime at Time.maximumDeltaTime (a third of a second by default). Here
            // the scaled step is never capped, so a 1 s frame at timeScale 2 gives deltaTime 2.
            deltaTime = i_Delta * s_TimeScale;
            s_Time += deltaTime;
            s_Unscaled += i_Delta;
        }

        internal static void Reset()
        {
            s_Time = 0;
            s_Unscaled = 0;
            s_TimeScale = 1f;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            frameCount = 0;
        }
    }

    /// <summary>Keys pressed by the host (UnityHost.PressKey): down during the next frame, up during the frame after.</summary>
    public partial class Input
    {
        private static readonly object s_Lock = new object();
        private static HashSet<KeyCode> s_Pending = new HashSet<KeyCode>();
        private static HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static HashSet<KeyCode> s_Up = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);

        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);

        public static int touchCount => 0;

        public static Touch GetTouch(int index)
        {
            throw new ArgumentException("Index out of bounds.", nameof(index));
        }

        internal static void Press(KeyCode i_Key)
        {
            lock (s_Lock)
            {
                s_Pending.Add(i_Key);
            }
        }

        /// <summary>Pending keys go down, except one released this very frame: it waits for the next.</summary>
        internal static void BeginFrame()
        {
            lock (s_Lock)
            {
                HashSet<KeyCode> l_Later = new HashSet<KeyCode>();
                foreach (KeyCode l_Key in s_Pending)
                {
                    (s_Up.Contains(l_Key) ? l_Later : s_Down).Add(l_Key);
                }
                s_Pending = l_Later;
            }
        }

        internal static void EndFrame()
        {
            s_Up = s_Down;
            s_Down = new HashSet<KeyCode>();
        }

        internal static void Reset()
        {
            lock (s_Lock)
            {
                s_Pending.Clear();
                s_Down.Clear();
                s_Up.Clear();
            }
        }
    }

    public enum TouchPhase
    {
        Began, Moved, Stationary, Ended, Canceled,
    }

    public partial struct Touch
    {
        public TouchPhase phase;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
    }

    /// <summary>Log lines go to UnityHost.Output.</summary>
    public partial class Debug
    {
        public static void Log(object message) => UnityHost.WriteLine(Text(message));

        public static void LogWarning(object message) => UnityHost.WriteLine("Warning: " + Text(message));

        public static void LogError(object message) => UnityHost.WriteLine("Error: " + Text(message));

        public static void LogException(Exception exception)
        {
            lock (UnityHost.LoggedExceptions)
            {
                UnityHost.LoggedExceptions.Add(exception);
            }
            UnityHost.WriteLine(exception.GetType().FullName + ": " + exception.Message + Environment.NewLine + exception.StackTrace);
        }

        private static string Text(object i_Message) => i_Message?.ToString() ?? "Null";
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16,
    }

    public enum NetworkReachability
    {
        NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork,
    }

    public partial class Application
    {
        /// <summary>"PersistentData" under the current directory, created on demand.</summary>
        public static string persistentDataPath
        {
            get
            {
                // Unity uses a fixed per-platform folder. This stub uses a folder under the
                // process's current directory.
                string l_Path = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
                Directory.CreateDirectory(l_Path);
                return l_Path;
            }
        }

        /// <summary>
        /// These two are fixed values here; in Unity they depend on the device and its network.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        public static NetworkReachability internetReachability => NetworkReachability.NotReachable;

        /// <summary>Only asks: the host sees UnityHost.QuitRequested and ends the run (UnityHost.Quit).</summary>
        public static void Quit()
        {
            UnityHost.QuitRequested = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>The scenes are the host's (UnityHost.Scenes). A load completes on a later frame: the root objects not kept by
    /// DontDestroyOnLoad go, then the scene's objects are created.</summary>
    public partial class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            // Unity logs an error for a scene it doesn't know and returns null. Here the
            // dictionary indexer throws KeyNotFoundException.
            Action l_Create = UnityHost.Scenes[sceneName];
            UnityHost.WriteLine("SceneManager: loading " + sceneName);
            AsyncOperation l_Op = new AsyncOperation(() =>
            {
                foreach (GameObject l_Go in UnityHost.s_SceneObjects.FindAll(g => !g.m_DontDestroyOnLoad && g.m_Transform.m_Parent is null))
                {
                    UnityHost.DestroyNow(l_Go);
                }
                l_Create();
            });
            UnityHost.s_Operations.Add(l_Op);
            return l_Op;
        }
    }
}
