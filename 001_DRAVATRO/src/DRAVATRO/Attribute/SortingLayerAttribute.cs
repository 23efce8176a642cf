using UnityEngine;

namespace DRAVATRO.Attribute
{
    /// <summary>
    /// Marks a string field as a sorting-layer name (an inspector dropdown). The string itself is
    /// applied at run time by its owner (SortingLayerModifier).
    /// </summary>
    public class SortingLayerAttribute : PropertyAttribute
    {
        #region Public Methods

        public SortingLayerAttribute()
        { }

        #endregion
    }
}
