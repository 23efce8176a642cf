/*
 * Runs the operator setup screen of the game. On wake it gathers every OperatorMenuInfo entry
 * under the settings and statistics panels into a dictionary keyed by each entry's type string.
 * LoadGame copies values from the OperatorMenu singleton into those entries, and SaveGame copies
 * them back and persists them through SaveGameManager. Each frame, the up, down and select inputs
 * either move a highlight cursor across three tagged option groups or, once an entry has been
 * chosen with select, raise or lower its value and save after every step. Click handlers switch
 * panels, reset stats, clear credits, resume play and quit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using DRAVATRO;

/// <summary>
/// Must live on the same object as the BaseWindow machinery it overrides. It relies on the
/// OperatorMenu, SaveGameManager, ArcadeManager, KaboomManager and DRAVATROInputManager singletons
/// being present while it is open.
/// </summary>
public class OperatorPopup : BaseWindow
{
    /// <summary>
    /// Each member name doubles as a dictionary key: an OperatorMenuInfo is reached only when its
    /// m_Type string equals the member's ToString() exactly. Operator settings come first,
    /// statistics after, and the Count members only mark where each range ends, so no entry needs
    /// to carry those names.
    /// </summary>
    public enum SETTINGS_TYPE
    {
        CreditsPerGame,
        GameAudioVolume,
        AttractModeVolume,
        TicketValue,
        PaymentType,
        RedemptionMode,
        RedemptionUnitsName,
        TicketFeedTime,
        MinimumPayout,
        JackpotPayoutTickets,
        JackpotMinimum,
        CanShareCredits,
		BonusGamesAverage,
        TicketPerScore,
        BlocBeforeGold,
        PartyBlocValue,
        RandomBlocValue,
        ActivateBonus,
        Difficulty,
        NewJersey,
        FixedTickets,
        Language,
        WorldSelection,
        WorldTimer,
        CharacterSelection,
        CharacterTimer,
        StartGameFailSafeTimer,

        OperatorMenuCount,  // End of operator menu type

        LT_Games,
        LT_Credits,
        LT_Tickets,
        LT_AverageTickets,
        LT_Continues,
        LT_Bonus,

        LR_Games,
        LR_Credits,
        LR_Tickets,
        LR_AverageTickets,
        LR_Continues,
        LR_Bonus,
        LR_Date,
        StatMenuCount,  // End of stat menu type

        InternetGameLauncher,

        OthersCount,
    }

    /// <summary>
    /// Filled once in Awake from both panels and never changed afterwards. A key that no scene
    /// entry supplies is skipped by the setters and reads as zero from the getters. LR_Date is the
    /// exception, because it is indexed directly and must exist.
    /// </summary>
    private Dictionary<string, OperatorMenuInfo> m_Settings = new Dictionary<string, OperatorMenuInfo>();
    private const int NUM_SETTINGS_OM = 28;
    private const int NUM_SETTINGS_SM = 42;
    /// <summary>
    /// Tags of the three option groups that MoveCursor jumps between. The scene objects must carry
    /// exactly these tag strings.
    /// </summary>
    private const string GENERICOPTIONS = "GenericOptions";
    private const string SPECIFICOPTIONS = "SpecificOptions";
    private const string BOTTOMOPTIONS = "BottomOptions";

    public Text m_Version;
    public Text m_LifeTimeStats;
    public Text m_SinceResetStats;

    /// <summary>
    /// Only one of these two panels is active at a time after Start. The wifi view hides both.
    /// </summary>
    public GameObject m_OperatorParent;
    public GameObject m_StatsParent;
    /// <summary>
    /// The cursor lands on these entries whenever the matching panel is shown.
    /// </summary>
    public Selectable m_OperatorFirst;
    public Selectable m_StatsFirst;

    [Header("NEW JERSEY SETTINGS")]
    public GameObject[] m_DefaultParameter;
    public GameObject[] m_NewJerseyParameters;

    [Header("WIFI")]
    [HideInInspector]
    public bool m_PropertySelected = false;

    // Internal
    private Selectable m_Selected = null;
    /// <summary>
    /// The entry the cursor is on. Many handlers dereference it without a null check, so it must be
    /// set, by ShowOperatorMenu in Start, before any input arrives.
    /// </summary>
    private Coroutine m_WaitingForInput = null;

    //-------------------------------------------------------------------------
    // Constructors
    //-------------------------------------------------------------------------
    protected override void Awake()
    {
        // Both panels are switched on first because GetComponentsInChildren without
        // includeInactive skips entries under inactive objects. Otherwise, whichever panel was
        // hidden in the scene would contribute no settings.
        base.Awake();

        m_OperatorParent.SetActive(true);
        m_StatsParent.SetActive(true);

        OperatorMenuInfo[] textSettings1 = m_OperatorParent.GetComponentsInChildren<OperatorMenuInfo>();
        OperatorMenuInfo[] textSettings2 = m_StatsParent.GetComponentsInChildren<OperatorMenuInfo>();
        // Dictionary.Add throws on a repeated key, so every non-empty m_Type must be unique across
        // both panels together. Entries with an empty or null type are display-only and are left
        // out.
        foreach (OperatorMenuInfo settings in textSettings1)
        {
            if (string.IsNullOrEmpty(settings.m_Type) == false)
            {
                m_Settings.Add(settings.m_Type, settings);
            }
        }

        foreach (OperatorMenuInfo settings in textSettings2)
        {
            if (string.IsNullOrEmpty(settings.m_Type) == false)
            {
                m_Settings.Add(settings.m_Type, settings);
            }
        }
    }
    //-------------------------------------------------------------------------
    protected void Start()
    {
        // This runs before LoadGame so the stats panel is hidden and m_Selected is set before any
        // values are pushed into the entries.
        ShowOperatorMenu();

        m_PropertySelected = false;

        // Shows the version string of the build in the operator screen.
        m_Version.text = SvnVersion.Version;

        LoadGame();

        // Notify operator menu
        OperatorMenu.Instance.OnOperatorPopupOpen();

        // Brings the default and New Jersey entry groups in line with the stored option when the
        // screen opens.
        UpdateNewJerseyParameter();
    }
    //-------------------------------------------------------------------------
    protected override void Update()
    {
        base.Update();
        // Polled every frame. The else-if chain handles at most one key per frame, in the order
        // up, down, select, so a frame with both up and down pressed only moves up.
        UpdateControls(0);
    }
    //-------------------------------------------------------------------------
    private void UpdateControls(int id)
    {
        if (DRAVATROInputManager.Instance.GetUpKeyDown())
        {
            OnPress_UpKey();
        }
        else if (DRAVATROInputManager.Instance.GetDownKeyDown())
        {
            OnPress_DownKey();
        }
        else if (DRAVATROInputManager.Instance.GetSelectKeyDown())
        {
            OnPress_SelectKey();
        }
    }
    //-------------------------------------------------------------------------
    protected void OnDestroy()
    {
    }
    //-------------------------------------------------------------------------
    public void Refresh()
    {
        // Re-reads every value from OperatorMenu, for callers that changed the settings elsewhere
        // while the popup stays open.
        LoadGame();
    }
    //-------------------------------------------------------------------------
    private void LoadGame()
    {
        // Each call is a no-op when no entry carries that type, so settings absent from the scene
        // are simply not shown. The int or float overload is picked by the type of the
        // OperatorMenu property passed in.
        SetSettingsValue(SETTINGS_TYPE.CreditsPerGame,          OperatorMenu.Instance.CreditsPerGame);
        SetSettingsValue(SETTINGS_TYPE.GameAudioVolume,         OperatorMenu.Instance.GameAudioVolume);
        SetSettingsValue(SETTINGS_TYPE.AttractModeVolume,       OperatorMenu.Instance.AttractAudioVolume);
        SetSettingsValue(SETTINGS_TYPE.TicketValue,             OperatorMenu.Instance.TicketValue);
        SetSettingsValue(SETTINGS_TYPE.PaymentType,             OperatorMenu.Instance.PaymentType);
        SetSettingsValue(SETTINGS_TYPE.RedemptionMode,          OperatorMenu.Instance.RedemptionMode);
        SetSettingsValue(SETTINGS_TYPE.RedemptionUnitsName,     OperatorMenu.Instance.RedemptionUnitName);
        SetSettingsValue(SETTINGS_TYPE.TicketFeedTime,          OperatorMenu.Instance.TicketFeedTime);
        SetSettingsValue(SETTINGS_TYPE.MinimumPayout,           OperatorMenu.Instance.MinimumPayout);
        SetSettingsValue(SETTINGS_TYPE.JackpotPayoutTickets,    OperatorMenu.Instance.JackpotPayout);
        SetSettingsValue(SETTINGS_TYPE.CanShareCredits,         OperatorMenu.Instance.CanShareCredits);
        SetSettingsValue(SETTINGS_TYPE.BonusGamesAverage,       OperatorMenu.Instance.AverageGamesToWinBonus);
        SetSettingsValue(SETTINGS_TYPE.TicketPerScore,          OperatorMenu.Instance.TicketPerScore);
        SetSettingsValue(SETTINGS_TYPE.Difficulty,              OperatorMenu.Instance.Difficulty);
        SetSettingsValue(SETTINGS_TYPE.ActivateBonus,           OperatorMenu.Instance.ActivateBonus);
        SetSettingsValue(SETTINGS_TYPE.NewJersey,               OperatorMenu.Instance.NewJerseySettings);
		SetSettingsValue(SETTINGS_TYPE.FixedTickets, 		OperatorMenu.Instance.FixedTickets);
        SetSettingsValue(SETTINGS_TYPE.Language,                OperatorMenu.Instance.Language);

        SetSettingsValue(SETTINGS_TYPE.WorldSelection,              OperatorMenu.Instance.WorldSelection);
        SetSettingsValue(SETTINGS_TYPE.WorldTimer,                  OperatorMenu.Instance.WorldSelectionTimer);
        SetSettingsValue(SETTINGS_TYPE.CharacterSelection,          OperatorMenu.Instance.CharacterSelection);
        SetSettingsValue(SETTINGS_TYPE.CharacterTimer,              OperatorMenu.Instance.CharacterSelectionTimer);
        SetSettingsValue(SETTINGS_TYPE.StartGameFailSafeTimer,      OperatorMenu.Instance.StartGameFailSafeTimer);

        SetSettingsValue(SETTINGS_TYPE.LT_Games,                OperatorMenu.Instance.LifeTimeGames);
        SetSettingsValue(SETTINGS_TYPE.LT_Credits,              OperatorMenu.Instance.LifeTimeCredits);
        SetSettingsValue(SETTINGS_TYPE.LT_Tickets,              OperatorMenu.Instance.LifeTimeTickets);
        // The average-ticket figures are only loaded here for display. SaveGame does not write
        // them back.
        SetSettingsValue(SETTINGS_TYPE.LT_AverageTickets,       OperatorMenu.Instance.LifeTimeAvgTicketPerGame);
        SetSettingsValue(SETTINGS_TYPE.LT_Continues,            OperatorMenu.Instance.LifeTimeContinues);
        SetSettingsValue(SETTINGS_TYPE.LT_Bonus,                OperatorMenu.Instance.LifeTimeJackpots);
        
        SetSettingsValue(SETTINGS_TYPE.LR_Games,                OperatorMenu.Instance.LastResetGames);
        SetSettingsValue(SETTINGS_TYPE.LR_Credits,              OperatorMenu.Instance.LastResetCredits);
        SetSettingsValue(SETTINGS_TYPE.LR_Tickets,              OperatorMenu.Instance.LastResetTickets);
        SetSettingsValue(SETTINGS_TYPE.LR_AverageTickets,       OperatorMenu.Instance.LastResetAvgTicketPerGame);
        SetSettingsValue(SETTINGS_TYPE.LR_Continues,            OperatorMenu.Instance.LastResetContinues);
        SetSettingsValue(SETTINGS_TYPE.LR_Bonus,                OperatorMenu.Instance.LastResetJackpots);
        // Packs the reset date into one int: year in bits 16 and up, month in bits 8 to 15, day in
        // bits 0 to 7. For example, month 12 and day 31 give 0x0C1F in the low 16 bits. SetDate
        // indexes the dictionary directly, so a scene without an LR_Date entry throws here.
        SetDate((OperatorMenu.Instance.LastResetYear << 16) | (OperatorMenu.Instance.LastResetMonth << 8) | (OperatorMenu.Instance.LastResetDay));

        // Runs after every value is assigned, so each entry's Setup sees the final loaded value.
        SetupSettings();
    }
    //-------------------------------------------------------------------------
    private void SaveGame()
    {
        // Save operator settings to Operator Menu
        OperatorMenu.Instance.CreditsPerGame        = GetSettingsValue(SETTINGS_TYPE.CreditsPerGame);
        // GetSettingsValue returns 0 for a type with no entry in the scene, and that 0 is then
        // written into OperatorMenu. Any setting read here therefore needs a matching entry to
        // keep its stored value.
        OperatorMenu.Instance.GameAudioVolume       = GetSettingsValue(SETTINGS_TYPE.GameAudioVolume);
        OperatorMenu.Instance.AttractAudioVolume    = GetSettingsValue(SETTINGS_TYPE.AttractModeVolume);
        OperatorMenu.Instance.TicketValue           = GetSettingsValue(SETTINGS_TYPE.TicketValue);
        OperatorMenu.Instance.PaymentType           = GetSettingsValue(SETTINGS_TYPE.PaymentType);
        OperatorMenu.Instance.RedemptionMode        = GetSettingsValue(SETTINGS_TYPE.RedemptionMode);
        OperatorMenu.Instance.RedemptionUnitName    = GetSettingsValue(SETTINGS_TYPE.RedemptionUnitsName);
        OperatorMenu.Instance.TicketFeedTime        = GetSettingsValue(SETTINGS_TYPE.TicketFeedTime);
        OperatorMenu.Instance.MinimumPayout         = GetSettingsValue(SETTINGS_TYPE.MinimumPayout);
        OperatorMenu.Instance.JackpotPayout         = GetSettingsValue(SETTINGS_TYPE.JackpotPayoutTickets);
        OperatorMenu.Instance.CanShareCredits       = GetSettingsValue(SETTINGS_TYPE.CanShareCredits);
        OperatorMenu.Instance.AverageGamesToWinBonus= GetSettingsValue(SETTINGS_TYPE.BonusGamesAverage);
        // Uses the float getter because this is the one operator setting stored as a fraction; the
        // int getter would drop its decimals.
        OperatorMenu.Instance.TicketPerScore        = GetSettingsFloatValue(SETTINGS_TYPE.TicketPerScore);
        OperatorMenu.Instance.Difficulty            = GetSettingsValue(SETTINGS_TYPE.Difficulty);
        OperatorMenu.Instance.ActivateBonus         = GetSettingsValue(SETTINGS_TYPE.ActivateBonus);
        OperatorMenu.Instance.NewJerseySettings     = GetSettingsValue(SETTINGS_TYPE.NewJersey);
		OperatorMenu.Instance.FixedTickets 		   	= GetSettingsValue(SETTINGS_TYPE.FixedTickets);
        OperatorMenu.Instance.Language              = GetSettingsValue(SETTINGS_TYPE.Language);

        OperatorMenu.Instance.WorldSelection        = GetSettingsValue(SETTINGS_TYPE.WorldSelection);
        OperatorMenu.Instance.WorldSelectionTimer   = GetSettingsValue(SETTINGS_TYPE.WorldTimer);
        OperatorMenu.Instance.CharacterSelection    = GetSettingsValue(SETTINGS_TYPE.CharacterSelection);
        OperatorMenu.Instance.CharacterSelectionTimer = GetSettingsValue(SETTINGS_TYPE.CharacterTimer);
        OperatorMenu.Instance.StartGameFailSafeTimer  = GetSettingsValue(SETTINGS_TYPE.StartGameFailSafeTimer);

        OperatorMenu.Instance.LifeTimeGames         = GetSettingsValue(SETTINGS_TYPE.LT_Games);
        OperatorMenu.Instance.LifeTimeCredits       = GetSettingsValue(SETTINGS_TYPE.LT_Credits);
        OperatorMenu.Instance.LifeTimeTickets       = GetSettingsValue(SETTINGS_TYPE.LT_Tickets);
        OperatorMenu.Instance.LifeTimeContinues     = GetSettingsValue(SETTINGS_TYPE.LT_Continues);
        OperatorMenu.Instance.LifeTimeJackpots      = GetSettingsValue(SETTINGS_TYPE.LT_Bonus);
        
        OperatorMenu.Instance.LastResetGames        = GetSettingsValue(SETTINGS_TYPE.LR_Games);
        OperatorMenu.Instance.LastResetCredits      = GetSettingsValue(SETTINGS_TYPE.LR_Credits);
        OperatorMenu.Instance.LastResetTickets      = GetSettingsValue(SETTINGS_TYPE.LR_Tickets);
        OperatorMenu.Instance.LastResetContinues    = GetSettingsValue(SETTINGS_TYPE.LR_Continues);
        OperatorMenu.Instance.LastResetJackpots     = GetSettingsValue(SETTINGS_TYPE.LR_Bonus);
        // Reverses the packing done in LoadGame. The year takes everything above bit 16 with no
        // mask, while month and day are masked to 8 bits. For example, 0x0C1F in the low bits
        // unpacks to month 12 and day 31.
        OperatorMenu.Instance.LastResetYear         = (GetDate() >> 16);
        OperatorMenu.Instance.LastResetMonth        = (GetDate() >> 8) & 0xFF;
        OperatorMenu.Instance.LastResetDay          = (GetDate()) & 0xFF;

        // Recalculate the stats
        SetupSettings();

        // Persists everything after OperatorMenu has been updated. Because the up and down
        // handlers call SaveGame, this runs on every single value change, not only on exit.
        SaveGameManager.Instance.SaveAllData();
    }
    //-------------------------------------------------------------------------
    private int GetDate()
    {
        // Throws KeyNotFoundException if no entry is typed LR_Date. Unlike the other getters, this
        // one has no fallback.
        return m_Settings[SETTINGS_TYPE.LR_Date.ToString()].m_DateValue;
    }
    //-------------------------------------------------------------------------
    private int GetSettingsValue(SETTINGS_TYPE i_Type)
    {
        if (m_Settings.ContainsKey(i_Type.ToString()))
        {
            // The float value is cast to int, which truncates toward zero. For example, 2.7 is
            // read as 2, so only TicketPerScore keeps fractional precision.
            return ((int)m_Settings[i_Type.ToString()].m_CurrentValue);
        }
        return 0;
    }
    //-------------------------------------------------------------------------
    private float GetSettingsFloatValue(SETTINGS_TYPE i_Type)
    {
        if (m_Settings.ContainsKey(i_Type.ToString()))
        {
            return m_Settings[i_Type.ToString()].m_CurrentValue;
        }
        return 0f;
    }
    //-------------------------------------------------------------------------
    private void SetDate(int i_Value)
    {
        m_Settings[SETTINGS_TYPE.LR_Date.ToString()].m_DateValue = i_Value;
    }
    //-------------------------------------------------------------------------
    private void SetSettingsValue(SETTINGS_TYPE i_Type, int i_Value)
    {
        if (m_Settings.ContainsKey(i_Type.ToString()))
        {
            m_Settings[i_Type.ToString()].m_CurrentValue = i_Value;
        }
    }
    //-------------------------------------------------------------------------
    private void SetSettingsValue(SETTINGS_TYPE i_Type, float i_Value)
    {
        if (m_Settings.ContainsKey(i_Type.ToString()))
        {
            m_Settings[i_Type.ToString()].m_CurrentValue = i_Value;
        }
    }
    //-------------------------------------------------------------------------
    private void SetupSettings()
    {
        // Calls Setup on every registered entry from both panels, whichever panel is currently
        // visible.
        foreach (KeyValuePair<string, OperatorMenuInfo> pair in m_Settings)
        {
            pair.Value.Setup();
        }
    }

    //-------------------------------------------------------------------------
    public void Resume()
    {
        // The active flag is cleared before saving and closing, so OperatorMenu already sees the
        // operator screen as inactive when it is notified at the end.
        OperatorMenu.Instance.m_IsOperatorActive = false;

        // Saving comes before ChangeAudioVolume, so the volume change reads the values the
        // operator just set.
        SaveGame();

        // Apply new volume settings
        OperatorMenu.Instance.ChangeAudioVolume();

        // Closes the window before the close notification goes out.
        Close(false);

        // Notify operator menu
        OperatorMenu.Instance.OnOperatorPopupClose();
    }

    //-------------------------------------------------------------------------
    public void QuitGame()
    {
        // Save settings
        SaveGame();

        // The settings are saved first because the process is killed right after this call, and no
        // later code or shutdown callbacks run.
        KaboomManager.Instance.QuitToWindows();

        // Stop this application
        System.Diagnostics.Process.GetCurrentProcess().Kill();
    }
	
    //-------------------------------------------------------------------------
    private void OnPress_DownKey()
    {
        if (m_PropertySelected)
        {
            // Edit mode is only entered when the selected object had an OperatorMenuInfo, but the
            // null check still guards in case the selection changed since.
            OperatorMenuInfo settings = m_Selected.GetComponent<OperatorMenuInfo>();
            if (settings != null)
            {
                // Down lowers the value. Any limits or wrapping are left to OperatorMenuInfo.
                settings.Decrement();
                // The save must come before OnParameterChanged, because UpdateNewJerseyParameter
                // reads the stored OperatorMenu flag, not the entry's own value.
                SaveGame();
                OnParameterChanged(settings.m_Type);
            }
        }
        else
        {
            // Outside edit mode, down moves the cursor to the next entry.
            MoveCursor(KaboomButton.Button.BUTTON_DOWN_PRESS);
        }
    }

    //-------------------------------------------------------------------------
    private void OnPress_UpKey()
    {
        if (m_PropertySelected)
        {
            OperatorMenuInfo settings = m_Selected.GetComponent<OperatorMenuInfo>();
            if (settings != null)
            {
                // Mirrors the down handler: raise, save, then react to the change.
                settings.Increment();
                SaveGame();
                OnParameterChanged(settings.m_Type);
            }
        }
        else
        {
            // Outside edit mode, up moves the cursor to the previous entry.
            MoveCursor(KaboomButton.Button.BUTTON_UP_PRESS);
        }
    }

    //-------------------------------------------------------------------------
    private void OnPress_LeftKey()
    {
        // Left and right only move the cursor, never edit. Left behaves as up and right behaves as
        // down.
        if (m_PropertySelected == false)
        {
            MoveCursor(KaboomButton.Button.BUTTON_UP_PRESS);
        }
    }

    //-------------------------------------------------------------------------
    private void OnPress_RightKey()
    {
        if (m_PropertySelected == false)
        {
            MoveCursor(KaboomButton.Button.BUTTON_DOWN_PRESS);
        }
    }

    //-------------------------------------------------------------------------
    private void MoveCursor(KaboomButton.Button i_Button)
    {
        // Moves the highlight within the current group, or on to a neighbouring tagged group when
        // the end is reached. The three groups form a cycle: going down runs Generic, then
        // Specific if it is shown, then Bottom, then back to Generic, and going up runs the
        // reverse. Hidden children are skipped.
        Selectable newSelectable = null;
        Transform newParent = null;

        // FindGameObjectWithTag only returns active objects, so this is true only when the
        // Specific group is currently shown.
        bool specificOptionsChildActive = (GameObject.FindGameObjectWithTag(SPECIFICOPTIONS) != null) ? true : false;
        int selectedIndex = m_Selected.transform.GetSiblingIndex();
        switch (i_Button)
        {
            case KaboomButton.Button.BUTTON_UP_PRESS:
                bool foundAsChild=false;

                if (selectedIndex > 0)
                {
                    // Walks back to the nearest active earlier sibling and stops there even if it
                    // has no Selectable, in which case the move falls through to the group jump.
                    for (int i = selectedIndex; i > 0; i--)
                    {
                        if (m_Selected.transform.parent.GetChild(i - 1).gameObject.activeSelf)
                        {
                            newSelectable = m_Selected.transform.parent.GetChild(i - 1).GetComponentInChildren<Selectable>();
                            if (newSelectable != null)
                            {
                                foundAsChild = true;
                            }
                            break;
                        }
                    }
                }

                if (foundAsChild == false)
                {
                    // Any group tag that is jumped to must belong to an active object. Otherwise
                    // FindGameObjectWithTag returns null and reading .transform throws.
                    switch (m_Selected.transform.parent.tag)
                    {
                        case GENERICOPTIONS:
                            newParent = GameObject.FindGameObjectWithTag(BOTTOMOPTIONS).transform;
                            break;
                        case SPECIFICOPTIONS:
                            newParent = GameObject.FindGameObjectWithTag(GENERICOPTIONS).transform;
                            break;
                        case BOTTOMOPTIONS:
                            if (specificOptionsChildActive == true)
                            {
                                newParent = GameObject.FindGameObjectWithTag(SPECIFICOPTIONS).transform;
                            }
                            else
                            {
                                newParent = GameObject.FindGameObjectWithTag(GENERICOPTIONS).transform;
                            }
                            break;
                    }

                    if (newParent != null)
                    {
                        // Entering a group from below lands on its last active child. If that
                        // child has no Selectable, newSelectable stays null and the cursor does
                        // not move.
                        for (int i = newParent.childCount - 1; i >= 0; i--)
                        {
                            if (newParent.GetChild(i).gameObject.activeSelf)
                            {
                                newSelectable = newParent.GetChild(i).GetComponentInChildren<Selectable>();
                                break;
                            }
                        }
                    }
                    else if (newSelectable == null)
                    {
                        // Used when the current parent has none of the three tags. This wraps to
                        // the last child with a Selectable and, unlike the down case, does not
                        // check whether the child is active.
                        for (int i = m_Selected.transform.parent.childCount - 1; i >= 0; i--)
                        {
                            newSelectable = m_Selected.transform.parent.GetChild(i).GetComponentInChildren<Selectable>();
                            if (newSelectable != null)
                            {
                                break;
                            }
                        }
                    }
                }
                break;

            case KaboomButton.Button.BUTTON_DOWN_PRESS:

                bool foundAsSibling = false;

                if (selectedIndex < m_Selected.transform.parent.childCount - 1)
                {
                    // Mirrors the upward search: the nearest active later sibling ends the scan,
                    // whether or not it holds a Selectable.
                    for (int i = selectedIndex; i < (m_Selected.transform.parent.childCount - 1); i++)
                    {
                        if (m_Selected.transform.parent.GetChild(i + 1).gameObject.activeSelf)
                        {
                            newSelectable = m_Selected.transform.parent.GetChild(i + 1).GetComponentInChildren<Selectable>();
                            if (newSelectable != null)
                            {
                                foundAsSibling = true;
                            }
                            break;
                        }
                    }
                }

                if (foundAsSibling == false)
                {
                    switch (m_Selected.transform.parent.tag)
                    {
                        case GENERICOPTIONS:
                            // From the Generic group, the cursor moves into Specific only when it
                            // is shown; otherwise it skips straight to Bottom.
                            if (specificOptionsChildActive == true)
                            {
                                newParent = GameObject.FindGameObjectWithTag(SPECIFICOPTIONS).transform;
                            }
                            else
                            {
                                newParent = GameObject.FindGameObjectWithTag(BOTTOMOPTIONS).transform;
                            }
                            break;
                        case SPECIFICOPTIONS:
                            newParent = GameObject.FindGameObjectWithTag(BOTTOMOPTIONS).transform;
                            break;
                        case BOTTOMOPTIONS:
                            // Down from Bottom wraps around to the top of the Generic group.
                            newParent = GameObject.FindGameObjectWithTag(GENERICOPTIONS).transform;
                            break;
                    }

                    if (newParent != null)
                    {
                        // Entering a group from above lands on its first active child.
                        for (int i = 0; i < newParent.childCount; i++)
                        {
                            if (newParent.GetChild(i).gameObject.activeSelf)
                            {
                                newSelectable = newParent.GetChild(i).GetComponentInChildren<Selectable>();
                                break;
                            }
                        }
                    }
                    else if (newSelectable == null)
                    {
                        // Used when the current parent has none of the three tags. This wraps to
                        // the first active child that holds a Selectable.
                        for (int i = 0; i < m_Selected.transform.parent.childCount; i++)
                        {
                            if (m_Selected.transform.parent.GetChild(i).gameObject.activeSelf)
                            {
                                newSelectable = m_Selected.transform.parent.GetChild(i).GetComponentInChildren<Selectable>();
                                if (newSelectable != null)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                break;
        }

        // The cursor only moves when a target was found, so the old highlight is kept whenever the
        // search came up empty.
        if (newSelectable != null)
        {
            OperatorMenuInfo previousSettings = m_Selected.GetComponent<OperatorMenuInfo>();
            if (previousSettings != null)
            {
                // Settings entries un-highlight themselves. Plain buttons get their first child's
                // text reset to white, undoing the green set in Select.
                previousSettings.Deselect();
            }
            else if (m_Selected.transform.childCount > 0)
            {
                Text text = m_Selected.transform.GetChild(0).GetComponentInChildren<Text>();
                if (text != null)
                {
                    text.color = Color.white;
                }
            }

            m_Selected = newSelectable;
            Select(m_Selected);
        }
    }

    //-------------------------------------------------------------------------
    private void OnPress_SelectKey()
    {
        if (m_PropertySelected == false)
        {
            // Read before the click is sent, because the click can run a handler such as
            // OnClick_GameStats that replaces m_Selected. Edit mode is then decided by the entry
            // that was actually pressed.
            OperatorMenuInfo settings = m_Selected.GetComponent<OperatorMenuInfo>();

            PointerEventData eventData = new PointerEventData(EventSystem.current);
            // Simulates a pointer click, so buttons run the same onClick handlers as with a mouse.
            ExecuteEvents.Execute(m_Selected.gameObject, eventData, ExecuteEvents.pointerClickHandler);

            if (settings != null)
            {
                // Only settings entries enter edit mode. Plain buttons just fire their click.
                m_PropertySelected = true;
            }
        }
        else
        {
            m_PropertySelected = false;
            // Leaving edit mode re-applies the normal highlight to the same entry.
            Select(m_Selected);
        }
    }

    //-------------------------------------------------------------------------
    //GameMenu references
    //-------------------------------------------------------------------------
    public void OnClick_ClearCredits(int i_ID)
    {
        Debug.Log("CLEAR CREDITS");
        // The true flag passed to ResetTicketFeeder is separate from the credit clearing; the ID
        // parameter is not used.
        ArcadeManager.Instance.ClearCredits();
        ArcadeManager.Instance.ResetTicketFeeder(true); // Add true to reset the ragout of the ticket dispenser
    }

    public void OnClick_ClearAllCredits()
    {
        OnClick_ClearCredits(0);
    }

    //-------------------------------------------------------------------------
    public void OnClick_CloseErrorPopup(int i_ID)
    {
    }

    public void CloseAllErrorPopup()
    {
    }
    //-------------------------------------------------------------------------
    public void OnClick_GameStats()
    {
        ShowOperatorStats();
    }

    //-------------------------------------------------------------------------
    public void OnClick_ResumeGame()
    {
        // Goes through OperatorMenu rather than calling Resume directly.
        OperatorMenu.Instance.ToggleOperatorMenu();
    }

    //-------------------------------------------------------------------------
    public void OnClick_WifiSelection()
    {
        ShowConnectWifi();
    }
    //-------------------------------------------------------------------------
    public void OnClick_ConnectWifi()
    {
    }
    //-------------------------------------------------------------------------
    public void OnClick_RestartNow()
    {
        // Update text color
        if (m_Selected != null)
        {
            // Assumes the selected object has a first child with a Text component; otherwise this
            // line throws.
            m_Selected.transform.GetChild(0).GetComponent<Text>().color = Color.white;
        }
        OnClick_Back();
    }

    //-------------------------------------------------------------------------
    public void OnClick_QuitGame()
    {
        QuitGame();
    }

    //-------------------------------------------------------------------------
    public void OnClick_ResetStats()
    {
        OperatorMenu.Instance.ResetStats();

        // Reloads the entries after the reset so the stats panel shows the new values.
        LoadGame();
    }

    //-------------------------------------------------------------------------
    public void OnClick_Back()
    {
        ShowOperatorMenu();
    }
    //-------------------------------------------------------------------------
    private void ShowOperatorMenu()
    {
        m_OperatorParent.SetActive(true);
        m_StatsParent.SetActive(false);
        // Always restarts at the first settings entry, so the previous cursor position is not kept
        // across panel switches.
        m_Selected = m_OperatorFirst;
        Select(m_Selected);
    }
    //-------------------------------------------------------------------------
    private void ShowOperatorStats()
    {
        // Update text color
        m_Selected.transform.GetChild(0).GetComponent<Text>().color = Color.white;

        m_OperatorParent.SetActive(false);
        m_StatsParent.SetActive(true);
        m_Selected = m_StatsFirst;
        Select(m_Selected);
    }
    //-------------------------------------------------------------------------
    private void ShowConnectWifi()
    {
        // Update text color
        m_Selected.transform.GetChild(0).GetComponent<Text>().color = Color.white;

        // Both panels are hidden and m_Selected is kept, so the cursor stays on an object inside a
        // hidden panel.
        m_OperatorParent.SetActive(false);
        m_StatsParent.SetActive(false);
        Select(m_Selected);
    }
    //-------------------------------------------------------------------------
    private void Select(Selectable i_Selectable)
    {
        // Sets Unity's EventSystem selection, then applies the visual highlight: settings entries
        // use their own Select, and other objects turn their first child's text green.
        i_Selectable.Select();
        OperatorMenuInfo newSettings = i_Selectable.GetComponent<OperatorMenuInfo>();
        if (newSettings != null)
        {
            newSettings.Select();
        }
        else if (i_Selectable.transform.childCount > 0)
        {
            Transform target = i_Selectable.transform.GetChild (0);
            if (target != null)
            {
                Text text = target.GetComponentInChildren<Text> ();
                if (text != null)
                {
                    text.color = Color.green;
                }
            }
        }
    }

    //-------------------------------------------------------------------------
    private void OnParameterChanged(string i_Type)
    {
        // Compares type strings, so only the New Jersey entry triggers a layout change. Every
        // other setting needs no visibility update.
        if (i_Type == SETTINGS_TYPE.NewJersey.ToString())
        {
            UpdateNewJerseyParameter();
        }
    }

    //-------------------------------------------------------------------------
    private void UpdateNewJerseyParameter()
    {
        // Reads the stored flag, which is why callers save before calling this. Both arrays must
        // be fully assigned in the inspector, because a null slot throws here.
        bool isNewJersey = OperatorMenu.Instance.IsNewJersey;
        for (int i = 0; i < m_DefaultParameter.Length; i++)
        {
            m_DefaultParameter[i].SetActive(isNewJersey == false);
        }
        for (int i = 0; i < m_NewJerseyParameters.Length; i++)
        {
            m_NewJerseyParameters[i].SetActive(isNewJersey);
        }
    }
}
