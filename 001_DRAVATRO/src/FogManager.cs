/*
 * Holds three serialized fog presets and copies one, on request, into Unity's global
 * RenderSettings. Each public setter hands its preset to Apply, which writes every fog property in
 * one go, so the last call wins and no other state is kept.
 */
using System;
using UnityEngine;
using DRAVATRO;

/// <summary>
/// Three fog presets (tutorial, web-swing, gameplay), each applied at once to RenderSettings.
/// </summary>
public class FogManager : Singleton<FogManager>
{
    #region Public Types

    [Serializable]
    public class FogSettings
    {
        public bool m_Enabled = true;
        public Color m_Color = Color.gray;
        public FogMode m_Mode = FogMode.Linear;
        /// <summary>Used by the exponential modes.</summary>
        public float m_Density = 0.01f;
        /// <summary>Used by the linear mode.</summary>
        public float m_StartDistance = 0.0f;
        /// <summary>
        /// Linear fog is at full strength from this distance; with the defaults 0 and 300, an
        /// object 150 away is half fogged.
        /// </summary>
        public float m_EndDistance = 300.0f;
    }

    #endregion

    #region Private Fields

    [SerializeField]
    private FogSettings m_TutorialFog = new FogSettings();
    [SerializeField]
    private FogSettings m_WebswingFog = new FogSettings();
    [SerializeField]
    private FogSettings m_GameplayFog = new FogSettings();

    #endregion

    #region Public Methods

    public void SetTutorialFog()
    {
        Apply(m_TutorialFog);
    }

    public void SetWebswingFog()
    {
        Apply(m_WebswingFog);
    }

    public void SetGameplayFog()
    {
        Apply(m_GameplayFog);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// All six values are written, even those the chosen mode ignores, so nothing of the previous
    /// preset remains.
    /// </summary>
    private static void Apply(FogSettings i_Settings)
    {
        RenderSettings.fog = i_Settings.m_Enabled;
        RenderSettings.fogColor = i_Settings.m_Color;
        RenderSettings.fogMode = i_Settings.m_Mode;
        RenderSettings.fogDensity = i_Settings.m_Density;
        RenderSettings.fogStartDistance = i_Settings.m_StartDistance;
        RenderSettings.fogEndDistance = i_Settings.m_EndDistance;
    }

    #endregion
}
