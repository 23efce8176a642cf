using System;
using System.Collections.Generic;
using DRAVATRO;
using DRAVATRO_Localization;
using UnityEngine;

/// <summary>
/// Gives the text of a string id in the language chosen in the operator menu (0 English,
/// 1 French), read at each call so a change applies to the next text shown. Texts come from the
/// StringTable asset. Ids are matched without regard to case; an unknown id gives the id itself.
/// Texts may hold "{0}" for string.Format, and the operator texts "{name}" and "*" (see
/// OperatorMenu.GetLocString).
/// </summary>
public class LocalizationManager : Singleton<LocalizationManager>
{
    public const string STRING_TABLE_PATH = "Localization/StringTable";
    public const int LANGUAGE_ENGLISH = 0;
    public const int LANGUAGE_FRENCH = 1;

    private Dictionary<string, StringTable.Entry> m_Entries;

    public string GetString(LocID i_ID)
    {
        return GetString(i_ID.ToString());
    }

    public string GetString(string i_ID)
    {
        if (string.IsNullOrEmpty(i_ID))
        {
            return string.Empty;
        }

        StringTable.Entry l_Entry;
        if (!GetEntries().TryGetValue(i_ID, out l_Entry))
        {
            return i_ID;
        }

        string l_Text = GetLanguage() == LANGUAGE_FRENCH ? l_Entry.m_French : l_Entry.m_English;

        // A text missing in French falls back to English.
        if (string.IsNullOrEmpty(l_Text))
        {
            l_Text = l_Entry.m_English;
        }

        return l_Text ?? string.Empty;
    }

    /// <summary>
    /// The operator setting. Before the save is loaded OperatorMenu answers 0 (English), and
    /// without an OperatorMenu English is used; none is created here.
    /// </summary>
    private static int GetLanguage()
    {
        if (Singleton<OperatorMenu>.Exists())
        {
            return Singleton<OperatorMenu>.Instance.Language;
        }

        return LANGUAGE_ENGLISH;
    }

    private Dictionary<string, StringTable.Entry> GetEntries()
    {
        if (m_Entries == null)
        {
            m_Entries = new Dictionary<string, StringTable.Entry>(StringComparer.OrdinalIgnoreCase);

            StringTable l_Table = Resources.Load<StringTable>(STRING_TABLE_PATH);
            if (l_Table == null)
            {
                Debug.LogWarning("LocalizationManager: no string table at Resources/" + STRING_TABLE_PATH);
            }
            else
            {
                for (int i = 0; i < l_Table.m_Entries.Count; i++)
                {
                    StringTable.Entry l_Entry = l_Table.m_Entries[i];
                    if (l_Entry != null && !string.IsNullOrEmpty(l_Entry.m_ID))
                    {
                        m_Entries[l_Entry.m_ID] = l_Entry;
                    }
                }
            }
        }

        return m_Entries;
    }
}
