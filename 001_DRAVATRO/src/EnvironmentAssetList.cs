using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per environment type, the assets an environment of that type may show. Loaded from
/// Resources/LevelDesign/EnvironmentAssetList.
/// </summary>
public class EnvironmentAssetList : ScriptableObject
{
    #region Public Types

    [Serializable]
    public class Wrapper
    {
        [SerializeField]
        private List<ResourcesAsset> m_AssetList = new List<ResourcesAsset>();

        public List<ResourcesAsset> AssetList
        {
            get { return m_AssetList; }
        }
    }

    #endregion

    #region Public Fields

    /// <summary>
    /// Indexed by (int)Environment.eType, so the order must follow that enum.
    /// </summary>
    public Wrapper[] m_AssetNameListByType = new Wrapper[0];

    #endregion
}
