/*
 * Drives one row of an operator settings menu: a localized option label and a value label, found
 * as children in Awake. The row is colored white, green or red by Deselect, Select and Activate,
 * and a click activates it. Increment and Decrement step the value by m_PropertyStep, wrap past
 * the limits, and then refresh the value label. Setup fills the option label and then the value.
 * The value label shows the last reset date for Date rows, or a localized string indexed by the
 * current value when localized values are given, or else the number itself, clamped for display
 * unless the row is Unclamp.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class OperatorMenuInfo : MonoBehaviour, IPointerClickHandler
{
    protected const string LABELOPTION = "Labels_Option";
    private const string LABELVALUE = "Labels_Value";
    
    [Header("Infos")]
    [Enum(typeof(OperatorPopup.SETTINGS_TYPE), false)]
    public string m_Type;
    [Enum(typeof(LocID), true, "id_")]
    public string m_LabelOptionLocID;

    [Enum(typeof(LocID), true, "id_")]
    public string[] m_LocalizedValues;
    /// <summary>
    /// Date rows step m_DateValue but display the reset date; all other rows step m_CurrentValue.
    /// </summary>
    public ValueType m_ValueType;

    [Header("Property")]
    public float m_PropertyStep;
    public float m_PropertyMinLimit;
    public float m_PropertyMaxLimit = 1;

    /// <summary>
    /// Also serves as the index into m_LocalizedValues when that array is non-empty.
    /// </summary>
    [System.NonSerialized]
    public float m_CurrentValue;
    [System.NonSerialized]
    public int m_DateValue;

    // Label Refs
    protected Text m_LabelOption;
    protected Text m_LabelValue;

    public enum ValueType
    {
        Number, Date , Unclamp
    }
    protected virtual void Awake()
    {
        // Both children must exist under these exact names; if one is missing, the lookup returns
        // null and the GetComponent call on it throws.
        m_LabelOption = transform.FindChild(LABELOPTION).GetComponent<Text>();
        m_LabelValue = transform.FindChild(LABELVALUE).GetComponent<Text>();
    }

    public virtual void Setup()
    {
        // Does nothing until the option label is set, so Awake must run before Setup.
        if (m_LabelOption != null)
        {
            m_LabelOption.text = LocalizationManager.Instance.GetString(m_LabelOptionLocID);
            UpdateValue();
        }
    }

    protected virtual void UpdateValue()
    {
        SetValue();
    }

    public virtual void OnPointerClick(UnityEngine.EventSystems.PointerEventData i_EventData)
    {
        Activate();
    }

    public virtual void Activate()
    {
        m_LabelOption.color = Color.red;
        m_LabelValue.color = Color.red;
    }

    public virtual void Select()
    {
        m_LabelOption.color = Color.green;
        m_LabelValue.color = Color.green;
    }

    public virtual void Deselect()
    {
        m_LabelOption.color = Color.white;
        m_LabelValue.color = Color.white;
    }

    public virtual void Increment()
    {
        IncrementValueFloat();
    }
    public virtual void Decrement()
    {
        DecrementValueFloat();
    }

    private void IncrementValueFloat()
    {
        if(m_ValueType == ValueType.Date)
        {
            m_DateValue += (int)m_PropertyStep;
            m_DateValue = Mathf.RoundToInt(m_DateValue * 10.0f) / 10;

            // Stepping past the truncated max wraps around to the truncated min.
            if(m_DateValue > (int)m_PropertyMaxLimit)
            {
                m_DateValue = (int)m_PropertyMinLimit;
            }
        }
        else
        {
            m_CurrentValue += m_PropertyStep;
            // Rounding to one decimal keeps repeated float additions from piling up error. Past
            // the max, the value wraps to the min: with min 0, max 1 and step 0.5, the value goes
            // 0.5, 1.0, then 1.5, which becomes 0.
            m_CurrentValue = Mathf.Round(m_CurrentValue * 10.0f) / 10.0f;

            if (m_CurrentValue > m_PropertyMaxLimit)
            {
                m_CurrentValue = m_PropertyMinLimit;
            }
        }
        SetValue();
    }

    private void DecrementValueFloat()
    {
        if(m_ValueType == ValueType.Date)
        {
            m_DateValue -= (int)m_PropertyStep;
            m_DateValue = Mathf.RoundToInt(m_DateValue * 10.0f) / 10;

            if (m_DateValue < (int)m_PropertyMinLimit)
            {
                m_DateValue = (int)m_PropertyMaxLimit;
            }
        }
        else
        {
            m_CurrentValue -= m_PropertyStep;
            m_CurrentValue = Mathf.Round(m_CurrentValue * 10.0f) / 10.0f;

            // Going below the min wraps to the max: with min 0, max 1 and step 0.5, the value goes
            // 0, then -0.5, which becomes 1.
            if (m_CurrentValue < m_PropertyMinLimit)
            {
                m_CurrentValue = m_PropertyMaxLimit;
            }
        }
        SetValue();
    }

    private void SetValue()
    {
        if(m_ValueType == ValueType.Date)
        {
            // A Date row always shows OperatorMenu's last reset date as year/month/day, with no
            // zero padding of month or day.
            string year = OperatorMenu.Instance.LastResetYear.ToString();
            string month = OperatorMenu.Instance.LastResetMonth.ToString();
            string day = OperatorMenu.Instance.LastResetDay.ToString();

            m_LabelValue.text =  year + "/" + month + "/" + day;
        }
        else if (m_LocalizedValues.Length > 0)
        {
            string localizationID = GetLocalizedString();

            // An out-of-range index gives an empty string, and an entry named after LocID.NONE is
            // skipped too; both leave the label's previous text in place.
            if(!string.IsNullOrEmpty(localizationID))
            {
                if(localizationID != LocID.NONE.ToString())
                {
                    m_LabelValue.text = LocalizationManager.Instance.GetString(localizationID);
                }
            }
        }
        else if(m_ValueType == ValueType.Unclamp)
        {
            m_LabelValue.text = m_CurrentValue.ToString();
        }
        else
        {
            // Only the displayed text is clamped; m_CurrentValue itself keeps whatever value it
            // holds.
            m_LabelValue.text = Mathf.Clamp(m_CurrentValue, m_PropertyMinLimit, m_PropertyMaxLimit).ToString();
        }
    }

    private string GetLocalizedString()
    {
        // The float is truncated to an index, so 1.9 selects entry 1. Negative values, and values
        // at or beyond the array length, give an empty string.
        if (m_CurrentValue >= 0 && m_CurrentValue < m_LocalizedValues.Length)
        {
            return m_LocalizedValues[(int)m_CurrentValue];
        }

        return string.Empty;
    }
}
