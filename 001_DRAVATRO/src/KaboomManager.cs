/*
 * Connects one arcade I/O board to the rest of the game and, when enabled, keeps coin and ticket
 * state across restarts. Awake picks one of four board types from m_KaboomBoard and keeps only
 * that reference. Start routes the board's callbacks into private handlers, which pass them on to
 * events that game code joins through the Register methods. The feeder, output and light methods
 * forward to whichever board is set, or return a neutral value. Coin counts live here and are
 * saved after each change; tickets owed are read from the board each frame and saved when they
 * change; Start replays both from disk.
 */
using System;
using System.Collections;
using System.IO;
using System.Diagnostics;
using UnityEngine;
using LedControllerLib;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// A singleton; Awake calls base.Awake first and then sets the base flag m_DontDestroyOnLoad. Every
/// call below depends on the board reference that Awake chose.
/// </summary>
public class KaboomManager : DRAVATRO.Singleton<KaboomManager>
{
    /// <summary>
    /// Awake sets at most one of these four board references, and the rest stay null. Every
    /// dispatch chain below takes the first one that is set. The first two are tested through their
    /// implicit bool conversion, and the last two by comparing with null.
    /// </summary>
    private KaboomAdrioFx m_KaboomAdrioFx;
    private KaboomAdrioFxPlus m_KaboomAdrioFxPlus;
    private KaboomAdrioFxPlusTwoFeeders m_KaboomAdrioFxPlusTwoFeeders;
    private KaboomAdrioFxPlusFourFeeders m_KaboomAdrioFxPlusFourFeeders;

    /// <summary>
    /// One backup object serves both the coin file and the ticket file. Each save clears its
    /// mo_JSONData first, so a single file never holds coin keys and ticket keys together.
    /// </summary>
    private KaboomBackup m_KaboomBackup;

    /// <summary>
    /// Selects which board Awake fetches. Changing it after Awake has no effect, because the board
    /// reference is fixed there.
    /// </summary>
    public KaboomBoard m_KaboomBoard = KaboomBoard.KaboomAdrioFx;

    /// <summary>
    /// Gates BackupCoins and LoadBackupCoins. When false, coin counts exist only in memory.
    /// </summary>
    public bool m_BackupCoins = false;
    /// <summary>
    /// Gates BackupTicketsOwed, BackupTickets and LoadBackupTickets.
    /// </summary>
    public bool m_BackupTickets = false;

    //-----------------------------------------------------------------------
    public enum KaboomBoard
    {
        KaboomAdrioFx,
        KaboomAdrioFxPlus,
        KaboomAdrioFxPlusTwoFeeders,
        KaboomAdrioFxPlusFourFeeders
    }

    /// <summary>
    /// Used only by GetCoinCountInFeeder: First maps to coin count 1, Second to coin count 2, and
    /// Both to their sum.
    /// </summary>
    public enum KaboomFeeder
    {
        First,
        Second,
        Both
    }

    //-----------------------------------------------------------------------
    public delegate void OnKeyEvent(KaboomButton.Button aun16Button);
    /// <summary>
    /// Handlers receive the coins added in each of the four slots by one event, not the running
    /// totals.
    /// </summary>
    public delegate void OnCoinEvent(ushort aUn16CoinCount1, ushort aUn16CoinCount2, ushort aUn16CoinCount3, ushort aUn16CoinCount4);
    public delegate void OnFeederErrorEvent();
    public delegate void OnFeederEmptyEvent();
    /// <summary>
    /// Carries the empty state of each of the four feeders in one call. Only the four-feeder board
    /// raises it, through the handler registered in Start.
    /// </summary>
    public delegate void OnFourFeedersEmptyEvent(bool b_Empty1, bool b_Empty2, bool b_Empty3, bool b_Empty4);
    /// <summary>
    /// Reports one feeder's index and its empty state. This event is wired only for the four-feeder
    /// board.
    /// </summary>
    public delegate void OnFourFeedersIsEmptyEvent(int iFeeder, bool b_Empty);
    public delegate void OnObjectEvent(ushort un8SlotID, bool b_Success, bool b_Defective);
    public delegate void OnWheelSpinnerEvent(byte un8ResquestedTarget, byte un8RequestedPhase, byte un8Target, byte un8Phase);

    //-----------------------------------------------------------------------
    private const string s_CoinsFile = "ArcadeCoins";
    /// <summary>
    /// The file names are passed unchanged to KaboomBackup.Save and Load. Where they resolve on
    /// disk is decided inside KaboomBackup.
    /// </summary>
    private const string s_TicketsFile = "ArcadeTickets";

    /// <summary>
    /// These are the running coin counts per slot (1 to 4). KaboomOnCoinEvent raises them, the
    /// Decrement methods lower them, and BackupCoins saves them. As ushort they wrap on overflow:
    /// 65535 plus 1 becomes 0.
    /// </summary>
    private ushort m_CointCount1 = 0;
    private ushort m_CointCount2 = 0;
    private ushort m_CointCount3 = 0;
    private ushort m_CointCount4 = 0;

    /// <summary>
    /// These events stay private, so subscribers can only join or leave through the Register and
    /// Unregister methods. Some of those methods silently ignore the request for boards that never
    /// raise that event.
    /// </summary>
    private event OnKeyEvent m_OnKeyEvent = null;
    private event OnCoinEvent m_OnCoinEvent = null;
    private event OnFeederErrorEvent m_OnFeederErrorEvent = null;
    private event OnFeederEmptyEvent m_OnFeederEmptyEvent = null;
    private event OnFourFeedersEmptyEvent m_OnFourFeedersEmptyEvent = null;
    private event OnFourFeedersIsEmptyEvent m_OnFourFeedersIsEmptyEvent = null;
    private event OnObjectEvent m_OnObjectEvent = null;
    private event OnWheelSpinnerEvent m_OnWheelSpinnerEvent = null;

    /// <summary>
    /// Quit reads this flag to decide whether to delete the marker files. ForceQuit sets it from
    /// its argument; otherwise it stays true.
    /// </summary>
    private bool m_DeleteFiles = true;

    // The owed tickets (in units) last written by BackupTickets.
    private ushort m_BackedUpTickets1 = 0;
    private ushort m_BackedUpTickets2 = 0;

    //-----------------------------------------------------------------------
    public override void Awake()
    {
        // Runs the base singleton setup before the board is chosen or any files are touched.
        base.Awake();

        m_CointCount1 = 0;
        m_CointCount2 = 0;

        m_KaboomAdrioFx = null;
        
        m_KaboomAdrioFxPlus = null;

        m_KaboomAdrioFxPlusTwoFeeders = null;

        m_KaboomAdrioFxPlusFourFeeders = null;

        // Clearing the events here drops any subscription made before this Awake. Game code must
        // therefore register after Awake, typically in its own Start.
        m_OnKeyEvent = null;
        m_OnCoinEvent = null;
        m_OnFeederErrorEvent = null;
        m_OnFeederEmptyEvent = null;
        m_OnFourFeedersEmptyEvent = null;
        m_OnFourFeedersIsEmptyEvent = null;
        m_OnWheelSpinnerEvent = null;

        // Exactly one branch can match, so only the chosen board's reference becomes non-null. All
        // later dispatch relies on that.
        if (m_KaboomBoard == KaboomBoard.KaboomAdrioFx)
        {
            m_KaboomAdrioFx = DRAVATRO.Singleton<KaboomAdrioFx>.Instance;
        }
        else if(m_KaboomBoard == KaboomBoard.KaboomAdrioFxPlus)
        {
            m_KaboomAdrioFxPlus = DRAVATRO.Singleton<KaboomAdrioFxPlus>.Instance;
        }
        else if(m_KaboomBoard == KaboomBoard.KaboomAdrioFxPlusTwoFeeders)
        {
            m_KaboomAdrioFxPlusTwoFeeders = KaboomAdrioFxPlusTwoFeeders.Instance;
        }
        else if (m_KaboomBoard == KaboomBoard.KaboomAdrioFxPlusFourFeeders)
        {
            m_KaboomAdrioFxPlusFourFeeders = KaboomAdrioFxPlusFourFeeders.Instance;
        }



        // The marker file "ForceReboot" is created in the process's working directory at every
        // start. Only QuitToWindows deletes it, so the file stays on disk after any exit that
        // skips that step.
        m_KaboomBackup = new KaboomBackup();
        File.Create("ForceReboot").Dispose();
        // Started by name, so the coroutine method GameIsRunning must keep its name. It keeps
        // recreating "Game.run" for as long as this object lives.
        StartCoroutine("GameIsRunning");
        m_DontDestroyOnLoad = true;
    }

    //-----------------------------------------------------------------------
    void Start()
    {
        // Hooks each board callback to a private relay handler. Each branch hooks only the events
        // that board type offers: object events for Plus and two-feeder, the wheel spinner for
        // two-feeder, and per-feeder empty events for four-feeder.
        if (m_KaboomAdrioFx)
        {
            m_KaboomAdrioFx.RegisterOnKeyboardEventCallback(KaboomOnKeyboardEvent);
            m_KaboomAdrioFx.RegisterOnCoinEventCallback(KaboomOnCoinEvent);
            m_KaboomAdrioFx.RegisterOnFeederErrorEventCallback(KaboomOnFeederErrorEvent);
            m_KaboomAdrioFx.RegisterOnFeederEmptyEventCallback(KaboomOnFeederEmptyEvent);
        }
        else if (m_KaboomAdrioFxPlus)
        {
            m_KaboomAdrioFxPlus.RegisterOnKeyboardEventCallback(KaboomOnKeyboardEvent);
            m_KaboomAdrioFxPlus.RegisterOnCoinEventCallback(KaboomOnCoinEvent);
            m_KaboomAdrioFxPlus.RegisterOnFeederErrorEventCallback(KaboomOnFeederErrorEvent);
            m_KaboomAdrioFxPlus.RegisterOnFeederEmptyEventCallback(KaboomOnFeederEmptyEvent);
            m_KaboomAdrioFxPlus.RegisterOnObjectEventCallback(KaboomOnObjectEvent);
        }
        else if (m_KaboomAdrioFxPlusTwoFeeders != null)
        {
            m_KaboomAdrioFxPlusTwoFeeders.RegisterOnKeyboardEventCallback(KaboomOnKeyboardEvent);
            m_KaboomAdrioFxPlusTwoFeeders.RegisterOnCoinEventCallback(KaboomOnCoinEvent);
            m_KaboomAdrioFxPlusTwoFeeders.RegisterOnFeederErrorEventCallback(KaboomOnFeederErrorEvent);
            m_KaboomAdrioFxPlusTwoFeeders.RegisterOnFeederEmptyEventCallback(KaboomOnFeederEmptyEvent);
            m_KaboomAdrioFxPlusTwoFeeders.RegisterOnObjectEventCallback(KaboomOnObjectEvent);
            m_KaboomAdrioFxPlusTwoFeeders.RegisterOnWheelSpinnerEventCallback(KaboomOnWheelSpinnerEvent);
            // The two-feeder and four-feeder boards are started here explicitly, and Update pumps
            // them every frame. Their lifecycle methods are driven by this class rather than
            // called on their own.
            m_KaboomAdrioFxPlusTwoFeeders.Start();
        }
        else if (m_KaboomAdrioFxPlusFourFeeders != null)
        {
            m_KaboomAdrioFxPlusFourFeeders.RegisterOnKeyboardEventCallback(KaboomOnKeyboardEvent);
            m_KaboomAdrioFxPlusFourFeeders.RegisterOnCoinEventCallback(KaboomOnCoinEvent);
            m_KaboomAdrioFxPlusFourFeeders.RegisterOnFeederErrorEventCallback(KaboomOnFeederErrorEvent);
            m_KaboomAdrioFxPlusFourFeeders.RegisterOnFeederEmptyEventCallback(KaboomOnFeederEmptyEvent);
            m_KaboomAdrioFxPlusFourFeeders.RegisterOnFourFeedersEmptyEventCallback(KaboomOnFourFeedersEmptyEvent);
            m_KaboomAdrioFxPlusFourFeeders.RegisterOnFourFeedersIsEmptyEventCallback(KaboomOnFourFeedersIsEmptyEvent);
            m_KaboomAdrioFxPlusFourFeeders.Start();
        }

        // Both loads run after the board is hooked up and started. Restored coins then reach
        // listeners through KaboomOnCoinEvent, and restored tickets go to a started board.
        LoadBackupCoins();
        LoadBackupTickets();
    }

    //-----------------------------------------------------------------------
    void Update()
    {
        // Escape always ends the game through ForceQuit with file deletion, even while inputs are
        // locked.
        if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
        {
            ForceQuit();
        }

        if (!DRAVATROInputManager.INPUTS_LOCKED)
        {
            if (UnityEngine.Input.GetKeyDown(KeyCode.C))
            {
                KaboomOnCoinEvent(1, 0, 0, 0);
            }
            if (UnityEngine.Input.GetKeyDown(KeyCode.V))
            {
                KaboomOnCoinEvent(0, 1, 0, 0);
            }
            if (UnityEngine.Input.GetKeyDown(KeyCode.B))
            {
                KaboomOnCoinEvent(0, 0, 1, 0);
            }
            if (UnityEngine.Input.GetKeyDown(KeyCode.N))
            {
                KaboomOnCoinEvent(0, 0, 0, 1);
            }

            if (UnityEngine.Input.GetKeyDown(KeyCode.O))
            {
                KaboomOnKeyboardEvent(KaboomButton.Button.BUTTON_OPERATOR_PRESS);
            }
            else if (UnityEngine.Input.GetKeyUp(KeyCode.O))
            {
                KaboomOnKeyboardEvent(KaboomButton.Button.BUTTON_OPERATOR_RELEASE);
            }
        }

        // Only the two-feeder and four-feeder boards are pumped from here, matching the explicit
        // Start calls above.
        if (m_KaboomAdrioFxPlusTwoFeeders != null)
        {
            m_KaboomAdrioFxPlusTwoFeeders.Update();
        }
        else if (m_KaboomAdrioFxPlusFourFeeders != null)
        {
            m_KaboomAdrioFxPlusFourFeeders.Update();
        }

        // Runs every frame. BackupTicketsOwed writes to disk only when the scaled owed values
        // differ from the last ones written.
        BackupTicketsOwed();
    }

    //-----------------------------------------------------------------------
    private void BackupTicketsOwed()
    {
        // The tickets owed change as tickets are given and fed; each change is backed up in units,
        // which LoadBackupTickets gives again after a restart.
        if (m_BackupTickets)
        {
            // Without a two-feeder board, GetCurrentTicketsOwed leaves the second value at 0. With
            // a four-feeder board both values stay 0, so nothing is ever written.
            ushort l_Owed1 = 0;
            ushort l_Owed2 = 0;
            GetCurrentTicketsOwed(ref l_Owed1, ref l_Owed2);
            // The operator's ticket value is clamped into the range from the TICKET_1 option value
            // to the TICKET_2 option value, then used as a multiplier. For example, 10 tickets
            // owed with a clamped value of 2 are stored as 20. The ushort cast wraps any product
            // above 65535.
            int l_TicketValue = Mathf.Clamp(OperatorMenu.Instance.TicketValue, (int)OperatorMenu.EOptionState.TICKET_1, (int)OperatorMenu.EOptionState.TICKET_2);
            l_Owed1 = (ushort)(l_Owed1 * l_TicketValue);
            l_Owed2 = (ushort)(l_Owed2 * l_TicketValue);
            // Comparing with the last values written turns a per-frame check into a file write
            // only on change.
            if (l_Owed1 != m_BackedUpTickets1 || l_Owed2 != m_BackedUpTickets2)
            {
                m_BackedUpTickets1 = l_Owed1;
                m_BackedUpTickets2 = l_Owed2;
                BackupTickets(l_Owed1, l_Owed2);
            }
        }
    }

    //-----------------------------------------------------------------------
    public override void OnDestroy()
    {
        // Mirrors Start: removes the same relay handlers from whichever board was hooked, before
        // the base singleton teardown.
        if (m_KaboomAdrioFx)
        {
            m_KaboomAdrioFx.UnregisterOnKeyboardEventCallback(KaboomOnKeyboardEvent);
            m_KaboomAdrioFx.UnregisterOnCoinEventCallback(KaboomOnCoinEvent);
            m_KaboomAdrioFx.UnregisterOnFeederErrorEventCallback(KaboomOnFeederErrorEvent);
            m_KaboomAdrioFx.UnregisterOnFeederEmptyEventCallback(KaboomOnFeederEmptyEvent);
        }
        else if (m_KaboomAdrioFxPlus)
        {
            m_KaboomAdrioFxPlus.UnregisterOnKeyboardEventCallback(KaboomOnKeyboardEvent);
            m_KaboomAdrioFxPlus.UnregisterOnCoinEventCallback(KaboomOnCoinEvent);
            m_KaboomAdrioFxPlus.UnregisterOnFeederErrorEventCallback(KaboomOnFeederErrorEvent);
            m_KaboomAdrioFxPlus.UnregisterOnFeederEmptyEventCallback(KaboomOnFeederEmptyEvent);
            m_KaboomAdrioFxPlus.UnregisterOnObjectEventCallback(KaboomOnObjectEvent);
        }
        else if (m_KaboomAdrioFxPlusTwoFeeders != null)
        {
            m_KaboomAdrioFxPlusTwoFeeders.UnregisterOnKeyboardEventCallback(KaboomOnKeyboardEvent);
            m_KaboomAdrioFxPlusTwoFeeders.UnregisterOnCoinEventCallback(KaboomOnCoinEvent);
            m_KaboomAdrioFxPlusTwoFeeders.UnregisterOnFeederErrorEventCallback(KaboomOnFeederErrorEvent);
            m_KaboomAdrioFxPlusTwoFeeders.UnregisterOnFeederEmptyEventCallback(KaboomOnFeederEmptyEvent);
            m_KaboomAdrioFxPlusTwoFeeders.UnregisterOnObjectEventCallback(KaboomOnObjectEvent);
            m_KaboomAdrioFxPlusTwoFeeders.UnregisterOnWheelSpinnerEventCallback(KaboomOnWheelSpinnerEvent);
        }
        else if (m_KaboomAdrioFxPlusFourFeeders != null)
        {
            m_KaboomAdrioFxPlusFourFeeders.UnregisterOnKeyboardEventCallback(KaboomOnKeyboardEvent);
            m_KaboomAdrioFxPlusFourFeeders.UnregisterOnCoinEventCallback(KaboomOnCoinEvent);
            m_KaboomAdrioFxPlusFourFeeders.UnregisterOnFeederErrorEventCallback(KaboomOnFeederErrorEvent);
            m_KaboomAdrioFxPlusFourFeeders.UnregisterOnFeederEmptyEventCallback(KaboomOnFeederEmptyEvent);
            m_KaboomAdrioFxPlusFourFeeders.UnregisterOnFourFeedersEmptyEventCallback(KaboomOnFourFeedersEmptyEvent);
            m_KaboomAdrioFxPlusFourFeeders.UnregisterOnFourFeedersIsEmptyEventCallback(KaboomOnFourFeedersIsEmptyEvent);
            // The four-feeder board's teardown is called explicitly here, since this class drives
            // its lifecycle.
            m_KaboomAdrioFxPlusFourFeeders.OnDestroy();
        }

        base.OnDestroy();
    }

    //-----------------------------------------------------------------------
    void OnApplicationQuit()
    {
        // A normal application exit also goes through Quit, so tickets are backed up and, by
        // default, the marker files are removed.
        Quit();
    }

    private void Quit()
    {
        // The board's count is read a last time (a board that closed first read it as it closed),
        // and the tickets owed are backed up from it.
        IsTicketFeederEmpty();
        // The two-feeder and four-feeder boards get their quit step from here, after the last
        // count read and before the final ticket backup.
        if (m_KaboomAdrioFxPlusTwoFeeders != null)
        {
            m_KaboomAdrioFxPlusTwoFeeders.OnApplicationQuit();
        }
        else if (m_KaboomAdrioFxPlusFourFeeders != null)
        {
            m_KaboomAdrioFxPlusFourFeeders.OnApplicationQuit();
        }
        BackupTicketsOwed();

        // When m_DeleteFiles is false, "ForceReboot" and "Game.run" are left on disk.
        if (m_DeleteFiles)
        {
            QuitToWindows();
        }
    }

    /// <summary>
    /// Records whether to delete the marker files, then asks the application to quit. Quit is
    /// called directly because Process.Kill ends the process at once, and any later callback would
    /// not get to run. With i_DeleteFiles false the marker files remain.
    /// </summary>
    public void ForceQuit(bool i_DeleteFiles = true)
    {
        m_DeleteFiles = i_DeleteFiles;
        Application.Quit();
        Quit();
        Process.GetCurrentProcess().Kill();
    }

    //-----------------------------------------------------------------------
    public void QuitToWindows()
    {
        // Both files are plain relative paths, so they are resolved against the process's current
        // working directory, the same place Awake and GameIsRunning create them.
        if (File.Exists("ForceReboot"))
        {
            File.Delete("ForceReboot");
        }

        if (File.Exists("Game.run"))
        {
            File.Delete("Game.run");
        }
    }

    //-----------------------------------------------------------------------
    IEnumerator GameIsRunning()
    {
        // Each minute it recreates "Game.run" if it is missing, so the file comes back even after
        // it is deleted while the game runs. The loop ends only when this object is destroyed or
        // the coroutine is stopped.
        while (true)
        {
            if (!File.Exists("Game.run"))
            {
                File.Create("Game.run").Dispose();
            }
            yield return new WaitForSeconds(60);
        }
    }

    //-----------------------------------------------------------------------
    public void RegisterOnKeyboardEventCallback(OnKeyEvent ao_Event)
    {
        m_OnKeyEvent += ao_Event;
    }

    //-----------------------------------------------------------------------
    public void UnregisterOnKeyboardEventCallback(OnKeyEvent ao_Event)
    {
        m_OnKeyEvent -= ao_Event;
    }

    //-----------------------------------------------------------------------
    public void RegisterOnCoinEventCallback(OnCoinEvent ao_Event)
    {
        m_OnCoinEvent += ao_Event;
    }

    //-----------------------------------------------------------------------
    public void UnregisterOnCoinEventCallback(OnCoinEvent ao_Event)
    {
        m_OnCoinEvent -= ao_Event;
    }

    //-----------------------------------------------------------------------
    public void RegisterOnFeederErrorEventCallback(OnFeederErrorEvent ao_Event)
    {
        m_OnFeederErrorEvent += ao_Event;
    }

    //-----------------------------------------------------------------------
    public void UnregisterOnFeederErrorEventCallback(OnFeederErrorEvent ao_Event)
    {
        m_OnFeederErrorEvent -= ao_Event;
    }

    //-----------------------------------------------------------------------
    public void RegisterOnFeederEmptyEventCallback(OnFeederEmptyEvent ao_Event)
    {
        // With a four-feeder board the single-feeder empty event is never taken; listeners must
        // use the four-feeder empty events instead. This check reads the board chosen in Awake, so
        // it only works after Awake has run.
        if(m_KaboomAdrioFxPlusFourFeeders==null)
            m_OnFeederEmptyEvent += ao_Event;
    }

    //-----------------------------------------------------------------------
    public void UnregisterOnFeederEmptyEventCallback(OnFeederEmptyEvent ao_Event)
    {
        if (m_KaboomAdrioFxPlusFourFeeders == null)
            m_OnFeederEmptyEvent -= ao_Event;
    }

    //-----------------------------------------------------------------------
    public void RegisterOnFourFeedersEmptyEventCallback(OnFourFeedersEmptyEvent ao_Event)
    {   
        // Registration is accepted for every board type, but only the four-feeder board raises
        // this event.
        m_OnFourFeedersEmptyEvent += ao_Event;        
    }

    //-----------------------------------------------------------------------
    public void UnregisterOnFourFeedersEmptyEventCallback(OnFourFeedersEmptyEvent ao_Event)
    {
        m_OnFourFeedersEmptyEvent -= ao_Event;
    }

        //-----------------------------------------------------------------------
        public void RegisterOnFourFeedersIsEmptyEventCallback(OnFourFeedersIsEmptyEvent ao_Event)
    {
        m_OnFourFeedersIsEmptyEvent += ao_Event;
    }

    //-----------------------------------------------------------------------
    public void UnregisterOnFourFeedersIsEmptyEventCallback(OnFourFeedersIsEmptyEvent ao_Event)
    {
        m_OnFourFeedersIsEmptyEvent -= ao_Event;
    }

    //-----------------------------------------------------------------------
    public void RegisterOnObjectEventCallback(OnObjectEvent ao_Event)
    {
        // Object events are raised by the Plus and the two-feeder boards.
        if (m_KaboomAdrioFxPlus || m_KaboomAdrioFxPlusTwoFeeders != null)
        {
            m_OnObjectEvent += ao_Event;
        }
    }

    //-----------------------------------------------------------------------
    public void UnregisterOnObjectEventCallback(OnObjectEvent ao_Event)
    {
        // Uses the same condition as registration, so a handler added under one board type is
        // removed under the same one.
        if (m_KaboomAdrioFxPlus || m_KaboomAdrioFxPlusTwoFeeders != null)
        {
            m_OnObjectEvent -= ao_Event;
        }
    }

    //-----------------------------------------------------------------------
    public void RegisterOnWheelSpinnerEventCallback(OnWheelSpinnerEvent ao_Event)
    {
        // Only the two-feeder board raises wheel spinner events. For any other board the handler
        // is dropped without notice.
        if (m_KaboomAdrioFxPlusTwoFeeders != null)
        {
            m_OnWheelSpinnerEvent += ao_Event;
        }
    }

    //-----------------------------------------------------------------------
    public void UnregisterOnWheelSpinnerEventCallback(OnWheelSpinnerEvent ao_Event)
    {
        if (m_KaboomAdrioFxPlusTwoFeeders != null)
        {
            m_OnWheelSpinnerEvent -= ao_Event;
        }
    }

    //-----------------------------------------------------------------------
    public void GetCoinCount(ref ushort aUn16CoinCount1, ref ushort aUn16CoinCount2)
    {
        // Returns only slots 1 and 2; counts 3 and 4 are reached through the PlayerID overload.
        aUn16CoinCount1 = m_CointCount1;
        aUn16CoinCount2 = m_CointCount2;
    }

    //-----------------------------------------------------------------------
    public ushort GetCoinCount(PlayerID i_PlayerID)
    {
        // Any PlayerID other than One to Four gives 0.
        switch (i_PlayerID)
        {
            case PlayerID.One:
                return m_CointCount1;
            case PlayerID.Two:
                return m_CointCount2;
            case PlayerID.Three:
                return m_CointCount3;
            case PlayerID.Four:
                return m_CointCount4;
            default:
                return 0;
        }
    }

    //-----------------------------------------------------------------------
    public int GetCoinCountInFeeder(KaboomFeeder i_Feeder)
    {
        switch (i_Feeder)
        {
            case KaboomFeeder.First:
                return m_CointCount1;
            case KaboomFeeder.Second:
                return m_CointCount2;
            case KaboomFeeder.Both:
                // The sum is computed as an int, so it does not wrap the way GetTotalCoinCount
                // does.
                return m_CointCount1 + m_CointCount2;
        }
        return 0;
    }

    //-----------------------------------------------------------------------
    public bool SetCoinCount(int i_ID, ushort aUn16CoinCount)
    {
        // IDs are zero-based: 0 to 3 select slots 1 to 4. Any other ID changes nothing, yet the
        // method still saves and returns true.
        switch (i_ID)
        {
            case 0:
                m_CointCount1 = aUn16CoinCount;
            break;
            case 1:
                m_CointCount2 = aUn16CoinCount;
            break;
            case 2:
                m_CointCount3 = aUn16CoinCount;
            break;
            case 3:
                m_CointCount4 = aUn16CoinCount;
            break;
        }

        BackupCoins();

        return true;
    }

    //-----------------------------------------------------------------------
    public bool SetCoinCount(ushort aUn16CoinCount1, ushort aUn16CoinCount2)
    {
        m_CointCount1 = aUn16CoinCount1;
        m_CointCount2 = aUn16CoinCount2;

        BackupCoins();

        return true;
    }

    //-----------------------------------------------------------------------
    public bool DecrementCoinCount(ushort aUn16CoinCount1, ushort aUn16CoinCount2)
    {
        // The two slots are handled independently. A slot holding fewer coins than requested stays
        // unchanged, while the other slot is still reduced. For example, counts 3 and 1 with a
        // request of 2 and 2 become 1 and 1, and the method returns false.
        bool lb_Ret = true;

        if (m_CointCount1 >= aUn16CoinCount1)
        {
            m_CointCount1 -= aUn16CoinCount1;
        }
        else
        {
            lb_Ret = false;
        }

        if (m_CointCount2 >= aUn16CoinCount2)
        {
            m_CointCount2 -= aUn16CoinCount2;
        }
        else
        {
            lb_Ret = false;
        }

        // Saves even when nothing changed or the call returned false.
        BackupCoins();

        return lb_Ret;
    }

    //-----------------------------------------------------------------------
    public bool DecrementCoinCount(PlayerID i_ID, ushort aUn16CoinCount)
    {
        // Same rule as the two-slot overload, for one slot: an insufficient count is left
        // unchanged and false is returned. A PlayerID outside One to Four changes nothing and
        // returns true.
        bool lb_Ret = true;

        switch (i_ID)
        {
            case PlayerID.One:
                if (m_CointCount1 >= aUn16CoinCount)
                {
                    m_CointCount1 -= aUn16CoinCount;
                }
                else
                {
                    lb_Ret = false;
                }
            break;
            case PlayerID.Two:
                if (m_CointCount2 >= aUn16CoinCount)
                {
                    m_CointCount2 -= aUn16CoinCount;
                }
                else
                {
                    lb_Ret = false;
                }
            break;
            case PlayerID.Three:
                if (m_CointCount3 >= aUn16CoinCount)
                {
                    m_CointCount3 -= aUn16CoinCount;
                }
                else
                {
                    lb_Ret = false;
                }
            break;
            case PlayerID.Four:
                if (m_CointCount4 >= aUn16CoinCount)
                {
                    m_CointCount4 -= aUn16CoinCount;
                }
                else
                {
                    lb_Ret = false;
                }
            break;
        }

        BackupCoins();

        return lb_Ret;
    }

    //-----------------------------------------------------------------------
    public ushort GetTotalCoinCount()
    {
        // The sum of all four counts is cast to ushort, so a total above 65535 wraps. For example,
        // 40000 plus 30000 gives 4464.
        return (ushort)(m_CointCount1 + m_CointCount2 + m_CointCount3 + m_CointCount4);
    }

    //-----------------------------------------------------------------------
    public bool DecrementTotalCoinCount(ushort aUn16CoinCount)
    {
        // Only slots 1 and 2 are checked and drawn from: slot 1 first, then slot 2 for the rest.
        // The sum is compared as an int. If it is too small, nothing changes, nothing is saved,
        // and the method returns false. For example, counts 3 and 4 with a request of 5 become 0
        // and 2.
        bool lb_Ret = false;
        if ((m_CointCount1 + m_CointCount2) >= aUn16CoinCount)
        {
            lb_Ret = true;

            DecrementTotalCoinCount(ref m_CointCount1, ref aUn16CoinCount);

            DecrementTotalCoinCount(ref m_CointCount2, ref aUn16CoinCount);

            BackupCoins();
        }

        return lb_Ret;
    }

    //-----------------------------------------------------------------------
    private void DecrementTotalCoinCount(ref ushort CointCount, ref ushort aUn16CoinCount)
    {
        // Takes as much as this count holds and lowers the request by the amount taken. The
        // request reaches 0 once it is fully covered, which makes the second call a no-op.
        if (CointCount >= aUn16CoinCount)
        {
            CointCount -= aUn16CoinCount;
            aUn16CoinCount = 0;
        }
        else
        {
            aUn16CoinCount -= CointCount;
            CointCount = 0;
        }
    }

    //-----------------------------------------------------------------------
    public bool BackupCoins()
    {
        // Writes all four counts as strings under keys "Coins1" to "Coins4". It returns false when
        // backup is off or there is no data dictionary; otherwise it returns the Save result.
        if (m_BackupCoins && m_KaboomBackup.mo_JSONData != null)
        {
            m_KaboomBackup.mo_JSONData.Clear();

            m_KaboomBackup.mo_JSONData.Add("Coins1", m_CointCount1.ToString());
            m_KaboomBackup.mo_JSONData.Add("Coins2", m_CointCount2.ToString());
            m_KaboomBackup.mo_JSONData.Add("Coins3", m_CointCount3.ToString());
            m_KaboomBackup.mo_JSONData.Add("Coins4", m_CointCount4.ToString());

            return m_KaboomBackup.Save(s_CoinsFile);
        }
        return false;
    }

    //-----------------------------------------------------------------------
    private void LoadBackupCoins()
    {
        // If coin backup is off or Load fails, nothing is restored.
        if (m_BackupCoins && m_KaboomBackup.Load(s_CoinsFile))
        {
            if (m_KaboomBackup.mo_JSONData != null)
            {
                // A key missing from the file leaves that slot at 0. The ushort casts truncate
                // values above 65535.
                object lo_value;

                ushort lu16_CointCount1 = 0;
                ushort lu16_CointCount2 = 0;
                ushort lu16_CointCount3 = 0;
                ushort lu16_CointCount4 = 0;

                //-------------------------------------------------------
                if (m_KaboomBackup.mo_JSONData.TryGetValue("Coins1", out lo_value))
                {
                    lu16_CointCount1 = (ushort)ReturnExtensions.ResultToUint(lo_value);
                }

                if (m_KaboomBackup.mo_JSONData.TryGetValue("Coins2", out lo_value))
                {
                    lu16_CointCount2 = (ushort)ReturnExtensions.ResultToUint(lo_value);
                }

                if (m_KaboomBackup.mo_JSONData.TryGetValue("Coins3", out lo_value))
                {
                    lu16_CointCount3 = (ushort)ReturnExtensions.ResultToUint(lo_value);
                }

                if (m_KaboomBackup.mo_JSONData.TryGetValue("Coins4", out lo_value))
                {
                    lu16_CointCount4 = (ushort)ReturnExtensions.ResultToUint(lo_value);
                }

                // Restores through the insert handler, so the loaded values are added to the
                // current counts. Listeners get one coin event carrying the restored amounts, and
                // the counts are saved again.
                KaboomOnCoinEvent(lu16_CointCount1, lu16_CointCount2, lu16_CointCount3, lu16_CointCount4);
            }
        }
    }

    //-----------------------------------------------------------------------
    public bool IsTicketFeederBusy()
    {
        // Asks whichever single board is set. With no board set it answers false.
        if (m_KaboomAdrioFx)
        {
            return m_KaboomAdrioFx.IsTicketFeederBusy();
        }
        else if (m_KaboomAdrioFxPlus)
        {
            return m_KaboomAdrioFxPlus.IsTicketFeederBusy();
        }
        else if (m_KaboomAdrioFxPlusTwoFeeders != null)
        {
            return m_KaboomAdrioFxPlusTwoFeeders.IsTicketFeederBusy();
        }
        else if (m_KaboomAdrioFxPlusFourFeeders != null)
        {
            return m_KaboomAdrioFxPlusFourFeeders.IsTicketFeederBusy();
        }

        return false;
    }

    //-----------------------------------------------------------------------
    public void IsTicketFeederBusy(ref bool bFeeder1, ref bool bFeeder2, ref bool bFeeder3, ref bool bFeeder4)
    {
        // Only the four-feeder board fills these flags; otherwise they keep whatever values the
        // caller passed in.
        if (m_KaboomAdrioFxPlusFourFeeders != null)
        {
            m_KaboomAdrioFxPlusFourFeeders.IsTicketFeederBusy(ref bFeeder1, ref bFeeder2, ref bFeeder3, ref bFeeder4);
        }
    }

    //-----------------------------------------------------------------------
    public bool IsTicketFeederEmpty()
    {
        // Quit also calls this only for its effect on the board, and ignores the result.
        if (m_KaboomAdrioFx)
        {
            return m_KaboomAdrioFx.IsTicketFeederEmpty();
        }
        else if (m_KaboomAdrioFxPlus)
        {
            return m_KaboomAdrioFxPlus.IsTicketFeederEmpty();
        }
        else if (m_KaboomAdrioFxPlusTwoFeeders != null)
        {
            return m_KaboomAdrioFxPlusTwoFeeders.IsTicketFeederEmpty();
        }
        else if (m_KaboomAdrioFxPlusFourFeeders != null)
        {
            return m_KaboomAdrioFxPlusFourFeeders.IsTicketFeederEmpty();
        }

        return false;
    }

    //-----------------------------------------------------------------------
    public bool IsTicketFeederEmpty(int i_Feeder)
    {
        if (m_KaboomAdrioFxPlusFourFeeders != null)
        {
            // Returns the result of queuing an empty check on the four-feeder board, not the
            // feeder's empty state itself. Without that board it returns false.
            return m_KaboomAdrioFxPlusFourFeeders.AddFeederEmptyTask(i_Feeder);
        }
        return false;
    }

    //-----------------------------------------------------------------------
    public void IsTicketFeederError(ref bool bFeeder1, ref bool bFeeder2, ref bool bFeeder3, ref bool bFeeder4)
    {
        // As with the busy flags, the caller's values stay unchanged unless a four-feeder board is
        // set.
        if (m_KaboomAdrioFxPlusFourFeeders != null)
        {
            m_KaboomAdrioFxPlusFourFeeders.IsTicketFeederError(ref bFeeder1, ref bFeeder2, ref bFeeder3, ref bFeeder4);
        }
    }

    //-----------------------------------------------------------------------
    public bool ResetTicketFeeder(bool ab_FullReset = true)
    {
        if (m_KaboomAdrioFx)
        {
            return m_KaboomAdrioFx.ResetTicketFeeder(ab_FullReset);
        }
        else if (m_KaboomAdrioFxPlus)
        {
            return m_KaboomAdrioFxPlus.ResetTicketFeeder(ab_FullReset);
        }
        else if (m_KaboomAdrioFxPlusTwoFeeders != null)
        {
            return m_KaboomAdrioFxPlusTwoFeeders.ResetTicketFeeder(ab_FullReset);
        }
        else if (m_KaboomAdrioFxPlusFourFeeders != null)
        {
            return m_KaboomAdrioFxPlusFourFeeders.ResetTicketFeeder(ab_FullReset);
        }

        return false;
    }

    //-----------------------------------------------------------------------
    public bool ResetTicketFeeder(int iFeeder, bool ab_FullReset = true)
    {
        if (m_KaboomAdrioFxPlusFourFeeders != null)
        {
            // The per-feeder reset exists only on the four-feeder board; other boards return
            // false.
            return m_KaboomAdrioFxPlusFourFeeders.ResetTicketFeeder(iFeeder, ab_FullReset);
        }

        return false;
    }

    //-----------------------------------------------------------------------
    public bool GiveTicketsToFeeder(ushort iFeederID, ushort iTicket = 0, bool b_finalize = false)
    {
        if (m_KaboomAdrioFxPlusFourFeeders != null)
        {
            // Per-feeder dispensing for the four-feeder board. LoadBackupTickets uses it with
            // finalize true to replay each restored count.
            return m_KaboomAdrioFxPlusFourFeeders.GiveTickets(iFeederID, iTicket, b_finalize);
        }

        return false;
    }

    //-----------------------------------------------------------------------
    public bool GiveTickets(ushort i_ticket1, ushort i_ticket2, bool b_finalize = false)
    {
        // The AdrioFx and Plus boards take only the first count, so i_ticket2 is ignored for them.
        // The four-feeder board is not handled here and returns false.
        if (m_KaboomAdrioFx)
        {
            return m_KaboomAdrioFx.GiveTickets(i_ticket1, b_finalize);
        }
        else if (m_KaboomAdrioFxPlus)
        {
            return m_KaboomAdrioFxPlus.GiveTickets(i_ticket1, b_finalize);
        }
        else if (m_KaboomAdrioFxPlusTwoFeeders != null)
        {
            return m_KaboomAdrioFxPlusTwoFeeders.GiveTickets(i_ticket1, i_ticket2, b_finalize);
        }

        return false;
    }

    //-----------------------------------------------------------------------
    public void GetTicketsOwed(ref ushort i_ticket1, ref ushort i_ticket2)
    {
        // Both outputs are zeroed first, so boards that fill only one value, and the four-feeder
        // board, which fills none here, report 0 for the rest.
        i_ticket1 = 0;
        i_ticket2 = 0;

        if (m_KaboomAdrioFx)
        {
            m_KaboomAdrioFx.GetTicketsOwed(ref i_ticket1);
        }
        else if (m_KaboomAdrioFxPlus)
        {
            m_KaboomAdrioFxPlus.GetTicketsOwed(ref i_ticket1);
        }
        else if (m_KaboomAdrioFxPlusTwoFeeders != null)
        {
            m_KaboomAdrioFxPlusTwoFeeders.GetTicketsOwed(ref i_ticket1, ref i_ticket2);
        }
    }

    //-----------------------------------------------------------------------
    public void GetTicketsOwed(ushort i_Feeder, ref ushort i_ticket)
    {
        i_ticket = 0;

        if (m_KaboomAdrioFxPlusFourFeeders != null)
        {
            m_KaboomAdrioFxPlusFourFeeders.GetTicketsOwed(i_Feeder,ref i_ticket);
        }
    }

    //-----------------------------------------------------------------------
    public void GetCurrentTicketsOwed(ref ushort i_ticket1, ref ushort i_ticket2)
    {
        // BackupTicketsOwed reads these current values every frame. The zeroing works as in
        // GetTicketsOwed, so the four-feeder board yields 0 and 0.
        i_ticket1 = 0;
        i_ticket2 = 0;

        if (m_KaboomAdrioFx)
        {
            m_KaboomAdrioFx.GetCurrentTicketsOwed(ref i_ticket1);
        }
        else if (m_KaboomAdrioFxPlus)
        {
            m_KaboomAdrioFxPlus.GetCurrentTicketsOwed(ref i_ticket1);
        }
        else if (m_KaboomAdrioFxPlusTwoFeeders != null)
        {
            m_KaboomAdrioFxPlusTwoFeeders.GetCurrentTicketsOwed(ref i_ticket1, ref i_ticket2);
        }
    }

    //-----------------------------------------------------------------------
    public bool IsGivingTickets(int i_FeederID)
    {
        if (m_KaboomAdrioFxPlusFourFeeders != null)
        {
            return m_KaboomAdrioFxPlusFourFeeders.IsGivingTickets(i_FeederID);
        }
        return false;
    }

    //-----------------------------------------------------------------------
    private bool BackupTickets(ushort aUn16Tickets1, ushort aUn16Tickets2)
    {
        if (m_BackupTickets)
        {
            // This clears the data shared with the coin backup, so the ticket file holds only
            // "Tickets1" and "Tickets2".
            m_KaboomBackup.mo_JSONData.Clear();

            m_KaboomBackup.mo_JSONData.Add("Tickets1", aUn16Tickets1.ToString());
            m_KaboomBackup.mo_JSONData.Add("Tickets2", aUn16Tickets2.ToString());

            return m_KaboomBackup.Save(s_TicketsFile);
        }
        return false;
    }

    //-----------------------------------------------------------------------
    private void LoadBackupTickets()
    {
        // Reads up to four ticket keys. BackupTickets writes only the first two, so in files it
        // wrote, "Tickets3" and "Tickets4" are absent and stay 0.
        if (m_BackupTickets && m_KaboomBackup.Load(s_TicketsFile))
        {
            object lo_value;

            ushort lu16_TicketCount1 = 0;
            ushort lu16_TicketCount2 = 0;
            ushort lu16_TicketCount3 = 0;
            ushort lu16_TicketCount4 = 0;


            //-------------------------------------------------------
            if (m_KaboomBackup.mo_JSONData.TryGetValue("Tickets1", out lo_value))
            {
                lu16_TicketCount1 = (ushort)ReturnExtensions.ResultToUint(lo_value);
            }

            if (m_KaboomBackup.mo_JSONData.TryGetValue("Tickets2", out lo_value))
            {
                lu16_TicketCount2 = (ushort)ReturnExtensions.ResultToUint(lo_value);
            }

            if (m_KaboomBackup.mo_JSONData.TryGetValue("Tickets3", out lo_value))
            {
                lu16_TicketCount3 = (ushort)ReturnExtensions.ResultToUint(lo_value);
            }

            if (m_KaboomBackup.mo_JSONData.TryGetValue("Tickets4", out lo_value))
            {
                lu16_TicketCount4 = (ushort)ReturnExtensions.ResultToUint(lo_value);
            }
            // Every restored count is passed with finalize true. The four-feeder board gets one
            // call per feeder, indexed 0 to 3. Other boards get the first two counts through
            // GiveTickets, where single-counter boards use only the first.
            if (m_KaboomAdrioFxPlusFourFeeders != null)
            {
                GiveTicketsToFeeder(0, lu16_TicketCount1, true);
                GiveTicketsToFeeder(1, lu16_TicketCount2, true);
                GiveTicketsToFeeder(2, lu16_TicketCount3, true);
                GiveTicketsToFeeder(3, lu16_TicketCount4, true);
            }
            else
            {
                GiveTickets(lu16_TicketCount1, lu16_TicketCount2, true);
            }
        }
    }

    //-----------------------------------------------------------------------
    public void ClearOutput(KaboomOutput.Output i_Mask)
    {
        // Only the Plus and two-feeder boards have general outputs; other boards ignore the call.
        if (m_KaboomAdrioFxPlus)
        {
            m_KaboomAdrioFxPlus.ClearOutput(i_Mask);
        }
        else if (m_KaboomAdrioFxPlusTwoFeeders != null)
        {
            m_KaboomAdrioFxPlusTwoFeeders.ClearOutput(i_Mask);
        }
    }

    //-----------------------------------------------------------------------
    public void SetOutput(KaboomOutput.Output i_Mask)
    {
        if (m_KaboomAdrioFxPlus)
        {
            m_KaboomAdrioFxPlus.SetOutput(i_Mask);
        }
        else if (m_KaboomAdrioFxPlusTwoFeeders != null)
        {
            m_KaboomAdrioFxPlusTwoFeeders.SetOutput(i_Mask);
        }
    }

    //-----------------------------------------------------------------------
    public bool GivePrize(KaboomOutput.OutputPrize i_Slot)
    {
        // Prize slots exist only on the Plus and two-feeder boards; the rest return false.
        if (m_KaboomAdrioFxPlus)
        {
            return m_KaboomAdrioFxPlus.GivePrize(i_Slot);
        }
        else if (m_KaboomAdrioFxPlusTwoFeeders != null)
        {
            return m_KaboomAdrioFxPlusTwoFeeders.GivePrize(i_Slot);
        }

        return false;
    }

    //-----------------------------------------------------------------------
    public bool ClearPlayerLight(KaboomOutput.OutputPlayerLight i_Mask)
    {
        // Player lights exist only on the four-feeder board; other boards return false.
        if (m_KaboomAdrioFxPlusFourFeeders != null)
        {
            return m_KaboomAdrioFxPlusFourFeeders.ClearPlayerLight(i_Mask);
        }
        return false;
    }

    //-----------------------------------------------------------------------
    public bool SetPlayerLight(KaboomOutput.OutputPlayerLight i_Mask)
    {
        if (m_KaboomAdrioFxPlusFourFeeders != null)
        {
            return m_KaboomAdrioFxPlusFourFeeders.SetPlayerLight(i_Mask);
        }
        return false;
    }

    //-----------------------------------------------------------------------
    public void IncrementCounter(KaboomOutput.OutputExtended i_CounterId)
    {
        // The counter is forwarded to the Plus, two-feeder and four-feeder boards; with the
        // AdrioFx board nothing happens.
        if (m_KaboomAdrioFxPlus)
        {
            m_KaboomAdrioFxPlus.IncrementCounter(i_CounterId);
        }
        else if (m_KaboomAdrioFxPlusTwoFeeders != null)
        {
            m_KaboomAdrioFxPlusTwoFeeders.IncrementCounter(i_CounterId);
        }
        else if (m_KaboomAdrioFxPlusFourFeeders != null)
        {
            m_KaboomAdrioFxPlusFourFeeders.IncrementCounter(i_CounterId);
        }
    }

    //-----------------------------------------------------------------------
    public bool StartWheelSpinner(byte un8Target, byte un8Phase)
    {
        if (m_KaboomAdrioFxPlusTwoFeeders != null)
        {
            // The requested target and phase are later reported back, next to the reached ones,
            // through OnWheelSpinnerEvent.
            return m_KaboomAdrioFxPlusTwoFeeders.StartWheelSpinner(un8Target, un8Phase);
        }
        
        return false;
    }

    //-----------------------------------------------------------------------
    public bool SetLedDisplay(ushort un16Value)
    {
        if (m_KaboomAdrioFxPlusTwoFeeders != null)
        {
            return m_KaboomAdrioFxPlusTwoFeeders.SetLedDisplay(un16Value);
        }
        return false;
    }

    //-----------------------------------------------------------------------
    public void SetFeederEvents(bool ab_bool)
    {
        // Sets the SetFeederEvents property on whichever board is active, with the same dispatch
        // order as the other methods.
        if (m_KaboomAdrioFx)
        {
            m_KaboomAdrioFx.SetFeederEvents = ab_bool;
        }
        else if (m_KaboomAdrioFxPlus)
        {
            m_KaboomAdrioFxPlus.SetFeederEvents = ab_bool;
        }
        else if (m_KaboomAdrioFxPlusTwoFeeders != null)
        {
            m_KaboomAdrioFxPlusTwoFeeders.SetFeederEvents = ab_bool;
        }
        else if (m_KaboomAdrioFxPlusFourFeeders != null)
        {
            m_KaboomAdrioFxPlusFourFeeders.SetFeederEvents = ab_bool;
        }
    }

    //-----------------------------------------------------------------------
    private void KaboomOnKeyboardEvent(KaboomButton.Button aKey)
    {
        // Each relay checks for subscribers first, since invoking a null event would throw.
        if (m_OnKeyEvent != null)
        {
            m_OnKeyEvent(aKey);
        }
    }

    //-----------------------------------------------------------------------
    private void KaboomOnCoinEvent(ushort aUn16CoinCount1, ushort aUn16CoinCount2, ushort aUn16CoinCount3, ushort aUn16CoinCount4)
    {
        // Adds the increments before notifying, so listeners that call GetCoinCount see the new
        // totals. Listeners receive the increments, then the counts are saved. The ushort
        // additions wrap past 65535.
        m_CointCount1 += aUn16CoinCount1;
        m_CointCount2 += aUn16CoinCount2;
        m_CointCount3 += aUn16CoinCount3;
        m_CointCount4 += aUn16CoinCount4;

        if (m_OnCoinEvent != null)
        {
            m_OnCoinEvent(aUn16CoinCount1, aUn16CoinCount2, aUn16CoinCount3, aUn16CoinCount4);
        }

        BackupCoins();
    }

    //-----------------------------------------------------------------------
    private void KaboomOnFeederErrorEvent()
    {
        if (m_OnFeederErrorEvent != null)
        {
            m_OnFeederErrorEvent();
        }
    }

    //-----------------------------------------------------------------------
    private void KaboomOnFeederEmptyEvent()
    {
        if (m_OnFeederEmptyEvent != null)
        {
            m_OnFeederEmptyEvent();
        }
    }

    //-----------------------------------------------------------------------
    private void KaboomOnFourFeedersEmptyEvent(bool b_Empty1, bool b_Empty2, bool b_Empty3, bool b_Empty4)
    {
        if (m_OnFourFeedersEmptyEvent != null)
        {
            m_OnFourFeedersEmptyEvent(b_Empty1, b_Empty2, b_Empty3, b_Empty4);
        }
    }

    //-----------------------------------------------------------------------
    private void KaboomOnFourFeedersIsEmptyEvent(int iFeeder, bool bEmpty)
    {
        if (m_OnFourFeedersIsEmptyEvent != null)
        {
            m_OnFourFeedersIsEmptyEvent(iFeeder, bEmpty);
        }
    }

    //-----------------------------------------------------------------------
    private void KaboomOnObjectEvent(ushort un16SlotID, bool b_Success, bool b_Defective)
    {
        if (m_OnObjectEvent != null)
        {
            m_OnObjectEvent(un16SlotID, b_Success, b_Defective);
        }
    }

    //-----------------------------------------------------------------------
    private void KaboomOnWheelSpinnerEvent(byte un8ResquestedTarget, byte un8RequestedPhase, byte un8Target, byte un8Phase)
    {
        if (m_OnWheelSpinnerEvent != null)
        {
            m_OnWheelSpinnerEvent(un8ResquestedTarget, un8RequestedPhase, un8Target, un8Phase);
        }
    }

    //-----------------------------------------------------------------------
    public static string GetKaboomButtonShortName(KaboomButton.Button i_Button)
    {
        // The enum name is lowercased and tested in a fixed order, and the first match wins.
        // BUTTON_OPERATOR_PRESS contains "operator" and yields "Operator/Enter". Because
        // "right"/"down" is tested before "left"/"up", a name holding both gets "Right/Down". A
        // name matching none yields "NONE".
        if (i_Button.ToString().ToLower().Contains("operator"))
        {
            return "Operator/Enter";
        }
        else if (i_Button.ToString().ToLower().Contains("right") || i_Button.ToString().ToLower().Contains("down"))
        {
            return "Right/Down";
        }
        else if (i_Button.ToString().ToLower().Contains("left") || i_Button.ToString().ToLower().Contains("up"))
        {
            return "Left/Up";
        }
        else if (i_Button.ToString().ToLower().Contains("select"))
        {
            return "Select";
        }

        return "NONE";
    }
}
