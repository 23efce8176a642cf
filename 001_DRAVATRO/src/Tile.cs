using UnityEngine;

/// <summary>
/// Base of a track segment: the links where it meets its neighbours. Declares no Awake or Reset,
/// which LevelTile declares.
/// </summary>
public class Tile : MonoBehaviour
{
    #region Public Fields

    /// <summary>Exit link, where the next tile's entry link is placed.</summary>
    public Transform m_NextTileLink;

    /// <summary>Entry link.</summary>
    public Transform m_PreviousTileLink;

    /// <summary>Special tiles are destroyed, not pooled, once they scroll away.</summary>
    public bool m_IsSpecialTile;

    /// <summary>Pivot of a world rotation on this tile; null pivots on the exit link.</summary>
    public Transform m_CameraRotationPoint;

    #endregion
}
