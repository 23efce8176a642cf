using System;
using System.Collections.Generic;
using UnityEngine;

namespace DRAVATRO_Localization
{
    /// <summary>
    /// Asset (Resources/Localization/StringTable) holding every player-facing text in English and
    /// French, keyed by the LocID member name.
    /// </summary>
    public class StringTable : ScriptableObject
    {
        [Serializable]
        public class Entry
        {
            public string m_ID;
            public string m_English;
            public string m_French;
        }

        public List<Entry> m_Entries = new List<Entry>();
    }
}
