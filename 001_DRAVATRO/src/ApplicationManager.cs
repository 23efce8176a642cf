using UnityEngine;
using DRAVATRO;

/// <summary>
/// Application-wide switches: the attract-menu bots and the screen scale used to place HUD effects.
/// </summary>
public class ApplicationManager : Singleton<ApplicationManager>
{
    #region Public Fields

    /// <summary>
    /// Lets bots ready players in the attract menu, and forces difficulty 1 on a level reset.
    /// </summary>
    public bool m_UseBot = false;

    #endregion

    #region Private Fields

    /// <summary>
    /// Screen height the HUD was authored for.
    /// </summary>
    [SerializeField]
    private float m_ReferenceScreenHeight = 1080.0f;

    #endregion

    #region Public Properties

    /// <summary>
    /// Screen pixels per HUD unit (screen height over the authored height): a screen point divided
    /// by it is a HUD position. 1 until the manager wakes up, and whenever the screen size is
    /// unknown.
    /// </summary>
    public static float ScreenRatio { get; private set; } = 1.0f;

    #endregion

    #region Mono

    public override void Awake()
    {
        base.Awake();

        ScreenRatio = (m_ReferenceScreenHeight > 0.0f && Screen.height > 0) ? Screen.height / m_ReferenceScreenHeight : 1.0f;
    }

    #endregion
}
