using UnityEngine;

namespace DRAVATRO
{
    /// <summary>
    /// Base of the game's managers: one live instance per type. Instance finds the instance in the
    /// scene, or creates a GameObject named after the type with the component; Exists never creates
    /// one. A second instance destroys its GameObject in Awake.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        #region Static Fields

        /// <summary>
        /// Read by Awake: set it before base.Awake to keep the manager's object across scene loads.
        /// One flag per closed type.
        /// </summary>
        protected static bool m_DontDestroyOnLoad = false;

        private static T ms_Instance = null;
        private static bool ms_Destroyed = false;

        #endregion

        #region Static Methods

        /// <summary>
        /// The registered instance, else the one in the scene, else a new one. Works even when the
        /// subclass never calls base.Awake.
        /// </summary>
        public static T Instance
        {
            get
            {
                if (ms_Instance == null)
                {
                    T l_Instance = FindObjectOfType<T>();

                    if (l_Instance == null)
                    {
                        // AddComponent runs Awake, which registers the new instance already.
                        l_Instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    }

                    Register(l_Instance);
                }

                return ms_Instance;
            }
        }

        /// <summary>
        /// True when a live instance is registered or in the scene. Never creates one.
        /// </summary>
        public static bool Exists()
        {
            if (ms_Instance == null)
            {
                T l_Instance = FindObjectOfType<T>();

                if (l_Instance != null)
                {
                    Register(l_Instance);
                }
            }

            return ms_Instance != null;
        }

        /// <summary>
        /// True once the registered instance was destroyed and no new one took its place.
        /// </summary>
        public static bool IsDestroyed()
        {
            return ms_Destroyed && ms_Instance == null;
        }

        private static void Register(T i_Instance)
        {
            ms_Instance = i_Instance;
            ms_Destroyed = false;
        }

        #endregion

        #region Mono

        public virtual void Awake()
        {
            if (ms_Instance != null && !ReferenceEquals(ms_Instance, this))
            {
                Debug.LogWarning(string.Format("A second {0} was created on {1}; it destroys itself.", typeof(T).Name, gameObject.name));
                Destroy(gameObject);
                return;
            }

            Register(this as T);

            if (m_DontDestroyOnLoad)
            {
                DontDestroyOnLoad(gameObject);
            }
        }

        public virtual void OnDestroy()
        {
            // A duplicate being destroyed leaves the registered instance alone.
            if (ReferenceEquals(ms_Instance, this))
            {
                ms_Instance = null;
                ms_Destroyed = true;
            }
        }

        #endregion
    }
}
