using UnityEngine;

/// <summary>
/// On each mesh of an environment visual: turns its baked-lightmap lookup by the piece's yaw in the
/// world, through a float of its renderer's material.
/// </summary>
public class LightmapOrienter : MonoBehaviour
{
    #region Private Fields

    private const string LIGHTMAP_ANGLE_PROPERTY = "_LightmapAngle";

    #endregion

    #region Public Methods

    /// <summary>
    /// i_Angle is a yaw in degrees, brought into [0, 360).
    /// </summary>
    public void SetOrientation(float i_Angle)
    {
        Renderer l_Renderer = GetComponent<Renderer>();
        if (l_Renderer != null)
        {
            l_Renderer.material.SetFloat(LIGHTMAP_ANGLE_PROPERTY, Mathf.Repeat(i_Angle, 360.0f));
        }
    }

    #endregion
}
