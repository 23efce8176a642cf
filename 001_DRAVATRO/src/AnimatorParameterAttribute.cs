using UnityEngine;

/// <summary>
/// Marks a string field as the name of a parameter of the Animator held by the named field of the
/// same component (an inspector dropdown). No run-time behaviour.
/// </summary>
public class AnimatorParameterAttribute : PropertyAttribute
{
    #region Public Fields

    public readonly string m_AnimatorFieldName;

    #endregion

    #region Public Methods

    public AnimatorParameterAttribute(string i_AnimatorFieldName)
    {
        m_AnimatorFieldName = i_AnimatorFieldName;
    }

    #endregion
}
