using System;
using UnityEngine;

/// <summary>
/// Marks a string field (or a string list or array) to be edited as a dropdown of the member names
/// of an enum, optionally only those starting with a prefix. The field keeps the exact member name,
/// which the scripts parse back or compare with ToString().
/// </summary>
public class EnumAttribute : PropertyAttribute
{
    #region Public Fields

    public readonly Type m_EnumType;

    /// <summary>
    /// The second constructor argument, passed through as given; its meaning for the inspector is
    /// not stated by any caller.
    /// </summary>
    public readonly bool m_Flag;

    public readonly string m_Prefix;

    #endregion

    #region Public Methods

    public EnumAttribute(Type i_EnumType, bool i_Flag = true, string i_Prefix = null)
    {
        m_EnumType = i_EnumType;
        m_Flag = i_Flag;
        m_Prefix = i_Prefix;
    }

    #endregion
}
