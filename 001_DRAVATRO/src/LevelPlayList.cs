using System;
using System.Collections.Generic;
using UnityEngine;
using GarleRex;

/// <summary>
/// The designer's track: tile slots in play order for one and two players, pre-boss slots by
/// difficulty, attract-demo slots, and the transition and boss tiles. Loaded from
/// Resources/LevelDesign/LevelPlayList.
/// </summary>
public class LevelPlayList : ScriptableObject
{
    #region Public Types

    /// <summary>
    /// One slot of the track: interchangeable variations of a tile.
    /// </summary>
    [Serializable]
    public class Wrapper
    {
        public List<ResourcesAsset> m_VariationList = new List<ResourcesAsset>();

        public ResourcesAsset this[int i_Index]
        {
            get { return m_VariationList[i_Index]; }
        }

        public int Count
        {
            get { return m_VariationList.Count; }
        }

        /// <summary>
        /// A uniformly picked variation, or null when there is none.
        /// </summary>
        public ResourcesAsset Random()
        {
            return m_VariationList.Random();
        }
    }

    #endregion

    #region Public Fields

    public List<Wrapper> m_SinglePlayerTilePlayList = new List<Wrapper>();
    public List<Wrapper> m_MultiPlayerTilePlayList = new List<Wrapper>();

    public List<Wrapper> m_SinglePlayerPreBossListByDifficulty = new List<Wrapper>();
    public List<Wrapper> m_MultiPlayerPreBossListByDifficulty = new List<Wrapper>();

    public List<Wrapper> m_SinglePlayerDemoList = new List<Wrapper>();
    public List<Wrapper> m_MultiPlayerDemoList = new List<Wrapper>();

    public ResourcesAsset m_WebswingInTile = new ResourcesAsset();
    public ResourcesAsset m_WebswingOutTile = new ResourcesAsset();
    public ResourcesAsset m_FreefallInTile = new ResourcesAsset();
    public ResourcesAsset m_FreefallOutTile = new ResourcesAsset();
    public ResourcesAsset m_BossTile = new ResourcesAsset();

    #endregion
}
