using System;
using UnityEngine;

/// <summary>
/// One pool of PoolManager's settings: the prefab whose name keys the pool, and how many instances
/// are made in advance when the pool manager starts (0: made on first demand).
/// </summary>
[Serializable]
public class ObjectPool
{
    public GameObject m_Prefab;
    public int m_BufferCount;
}
