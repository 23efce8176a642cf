/*
 * A data-less Unity PropertyAttribute, usable as a marker for property drawers.
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute
{
    #region Public Methods
    
    public ReadOnlyAttribute()
    { }

    #endregion
}
