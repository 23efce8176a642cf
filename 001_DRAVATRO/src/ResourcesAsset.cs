using System;
using UnityEngine;

/// <summary>
/// A reference to a prefab (or other asset) under Resources, by its path. Two references to the
/// same path are the same asset: == and IsCopyOf compare paths.
/// </summary>
[Serializable]
public class ResourcesAsset
{
    #region Private Fields

    /// <summary>
    /// Path under Resources, without extension, e.g. "LevelDesign/Tiles/Level-01-03".
    /// </summary>
    [SerializeField]
    private string m_Path = string.Empty;

    #endregion

    #region Public Methods

    /// <summary>
    /// The asset itself (not an instance), or null when the path holds none of type T.
    /// </summary>
    public T Load<T>() where T : UnityEngine.Object
    {
        return Resources.Load<T>(m_Path);
    }

    /// <summary>
    /// The asset's name, the last part of its path; for a prefab, the name of its pool.
    /// </summary>
    public string GetName()
    {
        int l_Slash = m_Path.LastIndexOf('/');
        return l_Slash < 0 ? m_Path : m_Path.Substring(l_Slash + 1);
    }

    public bool IsCopyOf(ResourcesAsset i_Other)
    {
        return !ReferenceEquals(i_Other, null) && m_Path == i_Other.m_Path;
    }

    #endregion

    #region Operators

    public static bool operator ==(ResourcesAsset i_Left, ResourcesAsset i_Right)
    {
        if (ReferenceEquals(i_Left, null))
        {
            return ReferenceEquals(i_Right, null);
        }

        return i_Left.IsCopyOf(i_Right);
    }

    public static bool operator !=(ResourcesAsset i_Left, ResourcesAsset i_Right)
    {
        return !(i_Left == i_Right);
    }

    public override bool Equals(object i_Other)
    {
        return IsCopyOf(i_Other as ResourcesAsset);
    }

    public override int GetHashCode()
    {
        return m_Path == null ? 0 : m_Path.GetHashCode();
    }

    #endregion
}
