using System.Collections.Generic;
using UnityEngine;
using DRAVATRO;

/// <summary>
/// Pools of reusable objects, one per prefab listed in the settings, keyed by the prefab's name.
/// A taken object is live (active, at the scene root, named as its prefab) and gets the message
/// PoolOnStart on its whole hierarchy; a returned one gets PoolOnDestroy, then is deactivated and
/// kept under this manager.
/// </summary>
public class PoolManager : Singleton<PoolManager>
{
    #region Private Fields

    private const string MSG_POOL_ON_START = "PoolOnStart";
    private const string MSG_POOL_ON_DESTROY = "PoolOnDestroy";
    private const string CLONE_SUFFIX = "(Clone)";

    [SerializeField]
    private List<ObjectPool> m_ObjectPools = new List<ObjectPool>();

    private List<ObjectPool> m_ValidPools = null;
    private readonly Dictionary<string, ObjectPool> m_PoolsByName = new Dictionary<string, ObjectPool>();
    private readonly Dictionary<string, List<GameObject>> m_PooledObjects = new Dictionary<string, List<GameObject>>();
    private readonly HashSet<GameObject> m_Pooled = new HashSet<GameObject>();
    private readonly HashSet<string> m_ReportedNames = new HashSet<string>();

    #endregion

    // #######################################################################
    #region Public Methods

    /// <summary>
    /// A pooled object of that name, or a new instance of its prefab when the pool is empty (none
    /// if i_OnlyPooled). Null when no pool has that name. The object is returned active whatever
    /// isEnabled says: every caller uses it at once.
    /// </summary>
    public GameObject GetObjectForType(string i_Name, bool i_OnlyPooled = false, bool isEnabled = true)
    {
        return TakeObject(i_Name, false, Vector3.zero, Quaternion.identity, i_OnlyPooled);
    }

    // -----------------------------------------------------------------------
    /// <summary>
    /// As above, placed at the world position and rotation given (a new instance is created there,
    /// so its Awake sees them).
    /// </summary>
    public GameObject GetObjectForType(string i_Name, Vector3 i_Position, Quaternion i_Rotation, bool i_OnlyPooled = false, bool isEnabled = true)
    {
        return TakeObject(i_Name, true, i_Position, i_Rotation, i_OnlyPooled);
    }

    // -----------------------------------------------------------------------
    /// <summary>
    /// Returns the object to its pool. Null, destroyed or already pooled objects are ignored; an
    /// object whose name has no pool is destroyed.
    /// </summary>
    public void PoolObject(GameObject i_Object)
    {
        if (i_Object == null || m_Pooled.Contains(i_Object))
        {
            return;
        }

        BuildPools();

        string l_Name = PoolName(i_Object);
        if (!m_PoolsByName.ContainsKey(l_Name))
        {
            Debug.LogWarning(string.Format("PoolManager: no pool named {0}; the object is destroyed instead.", l_Name));
            Destroy(i_Object);
            return;
        }

        i_Object.BroadcastMessage(MSG_POOL_ON_DESTROY, SendMessageOptions.DontRequireReceiver);
        Store(l_Name, i_Object);
    }

    // -----------------------------------------------------------------------
    /// <summary>
    /// A copy of the pool settings (those with a prefab, one per name), free for the caller to
    /// change.
    /// </summary>
    public List<ObjectPool> GetObjectPoolList()
    {
        BuildPools();
        return new List<ObjectPool>(m_ValidPools);
    }

    #endregion

    // #######################################################################
    #region Mono

    private void Start()
    {
        BuildPools();

        foreach (ObjectPool l_Pool in m_ValidPools)
        {
            for (int i = 0; i < l_Pool.m_BufferCount; ++i)
            {
                Store(l_Pool.m_Prefab.name, CreateInstance(l_Pool, false, Vector3.zero, Quaternion.identity));
            }
        }
    }

    #endregion

    // #######################################################################
    #region Private Methods

    /// <summary>
    /// Indexes the settings on first use, so settings given after AddComponent are seen too.
    /// </summary>
    private void BuildPools()
    {
        if (m_ValidPools != null)
        {
            return;
        }

        m_ValidPools = new List<ObjectPool>();

        foreach (ObjectPool l_Pool in m_ObjectPools)
        {
            if (l_Pool == null || l_Pool.m_Prefab == null)
            {
                Debug.LogWarning("PoolManager: a pool has no prefab; it is skipped.");
                continue;
            }

            string l_Name = l_Pool.m_Prefab.name;
            if (m_PoolsByName.ContainsKey(l_Name))
            {
                Debug.LogWarning(string.Format("PoolManager: pool {0} is listed twice; the first one is kept.", l_Name));
                continue;
            }

            m_PoolsByName.Add(l_Name, l_Pool);
            m_PooledObjects.Add(l_Name, new List<GameObject>());
            m_ValidPools.Add(l_Pool);
        }
    }

    // -----------------------------------------------------------------------
    private GameObject TakeObject(string i_Name, bool i_Place, Vector3 i_Position, Quaternion i_Rotation, bool i_OnlyPooled)
    {
        BuildPools();

        ObjectPool l_Pool;
        if (string.IsNullOrEmpty(i_Name) || !m_PoolsByName.TryGetValue(i_Name, out l_Pool))
        {
            // Reported once per name: some callers probe names that a theme may lack.
            if (m_ReportedNames.Add(i_Name ?? string.Empty))
            {
                Debug.LogWarning(string.Format("PoolManager: no pool named {0}.", i_Name));
            }
            return null;
        }

        GameObject l_Object = null;
        List<GameObject> l_Pooled = m_PooledObjects[i_Name];

        // Objects destroyed while pooled are skipped.
        while (l_Object == null && l_Pooled.Count > 0)
        {
            l_Object = l_Pooled[l_Pooled.Count - 1];
            l_Pooled.RemoveAt(l_Pooled.Count - 1);
            m_Pooled.Remove(l_Object);
        }

        if (l_Object != null)
        {
            // Local values are kept, as they were when the object was pooled.
            l_Object.transform.SetParent(null, false);
            if (i_Place)
            {
                l_Object.transform.position = i_Position;
                l_Object.transform.rotation = i_Rotation;
            }
            l_Object.SetActive(true);
        }
        else if (i_OnlyPooled)
        {
            return null;
        }
        else
        {
            l_Object = CreateInstance(l_Pool, i_Place, i_Position, i_Rotation);
        }

        l_Object.BroadcastMessage(MSG_POOL_ON_START, SendMessageOptions.DontRequireReceiver);
        return l_Object;
    }

    // -----------------------------------------------------------------------
    private GameObject CreateInstance(ObjectPool i_Pool, bool i_Place, Vector3 i_Position, Quaternion i_Rotation)
    {
        GameObject l_Object = i_Place
            ? (GameObject)Instantiate(i_Pool.m_Prefab, i_Position, i_Rotation)
            : (GameObject)Instantiate(i_Pool.m_Prefab);

        // The name stays the prefab's, since it is the pool key when the object comes back.
        l_Object.name = i_Pool.m_Prefab.name;
        if (!l_Object.activeSelf)
        {
            l_Object.SetActive(true);
        }

        return l_Object;
    }

    // -----------------------------------------------------------------------
    private void Store(string i_Name, GameObject i_Object)
    {
        i_Object.SetActive(false);
        i_Object.transform.SetParent(transform, false);

        m_PooledObjects[i_Name].Add(i_Object);
        m_Pooled.Add(i_Object);
    }

    // -----------------------------------------------------------------------
    private static string PoolName(GameObject i_Object)
    {
        string l_Name = i_Object.name;
        return l_Name.EndsWith(CLONE_SUFFIX) ? l_Name.Substring(0, l_Name.Length - CLONE_SUFFIX.Length) : l_Name;
    }

    #endregion
}
