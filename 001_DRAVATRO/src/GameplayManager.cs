using System;
using System.Collections.Generic;
using UnityEngine;
using DRAVATRO;

/// <summary>
/// Owns the game-state machine, the players of the current run and the pause flag. The current
/// state runs every frame, paused or not; the pause is a flag only and never touches the time
/// scale, so states that count scaled time keep counting while the game is paused.
/// </summary>
public class GameplayManager : DRAVATRO.Singleton<GameplayManager>
{
    public delegate bool PlayerInputKey();
    public delegate void GameStartAction();
    public delegate void GameOverAction();

    private const string REWIND_TRIGGER = "Rewind";

    /// <summary>
    /// Plain fields rather than events, because the states invoke them from outside.
    /// </summary>
    public GameStartAction OnGameStart;
    public GameOverAction OnGameOver;

    public event Action<GameState> GameStateChanged;

    /// <summary>
    /// The hero prefab, one instance per player and run, created under m_CharacterContainer.
    /// </summary>
    public Character m_CharacterPrefab;
    public Transform m_CharacterContainer;

    /// <summary>
    /// Scroll speed factor of the tutorial rewind. It is a divisor, so it must not be 0.
    /// </summary>
    public float m_RewindSpeedMultiplier = 2f;

    public bool m_GodMode;

    public float m_StartPlayTime;
    public float m_EndPlayTime;

    private readonly List<Player> m_Players = new List<Player>();
    private GameState m_CurrentState;
    private bool m_IsPaused;
    private bool m_TutorialPopupShown;
    private bool m_IsRewinding;
    private Vector3 m_CharacterContainerStartPosition;

    public GameState CurrentState
    {
        get { return m_CurrentState; }
    }

    public List<Player> Players
    {
        get { return m_Players; }
    }

    public bool IsPaused
    {
        get { return m_IsPaused; }
    }

    #region Mono

    public override void Awake()
    {
        base.Awake();

        if (m_CharacterContainer == null)
        {
            m_CharacterContainer = new GameObject("Characters").transform;
            m_CharacterContainer.SetParent(transform, false);
        }

        m_CharacterContainerStartPosition = m_CharacterContainer.position;
    }

    /// <summary>
    /// Nothing else creates the first state. By Start every manager has run its Awake. The
    /// pausable update dispatcher follows the pause flag.
    /// </summary>
    private void Start()
    {
        GarleRex.UpdateManager.Instance.IsGameplayPaused = () => m_IsPaused;

        if (m_CurrentState == null)
        {
            ChangeState(new PreLoadState());
        }
    }

    private void Update()
    {
        if (m_CurrentState == null)
        {
            return;
        }

        if (m_CurrentState is TutorialState)
        {
            UpdateTutorial();
        }

        // Runs while paused too: the states check IsPaused themselves.
        m_CurrentState.OnExecute();
    }

    #endregion Mono

    #region States

    /// <summary>
    /// The switch is immediate, even when called from the running state's OnExecute: the old
    /// state exits, the new one enters, then the listeners hear of it.
    /// </summary>
    public void ChangeState(GameState i_NewState)
    {
        GameState l_OldState = m_CurrentState;
        if (l_OldState != null)
        {
            l_OldState.OnExit();
        }

        m_CurrentState = i_NewState;
        Debug.Log("GameplayManager: " + i_NewState.GetType().Name);
        i_NewState.OnEnter();

        // A state changed again from inside OnEnter has already been announced.
        if (m_CurrentState != i_NewState)
        {
            return;
        }

        // Nothing else opens the attract screen after the preload; the window manager keeps a
        // single instance, so this is a no-op when it is already up.
        if (i_NewState is AttractMenuState)
        {
            WindowManager.Instance.AddWindow(WindowID.ID.AttractModeWindow);
        }

        if (GameStateChanged != null)
        {
            GameStateChanged(i_NewState);
        }
    }

    public void Pause()
    {
        m_IsPaused = true;
    }

    public void Unpause()
    {
        m_IsPaused = false;
    }

    #endregion States

    #region Players

    /// <summary>
    /// Builds the players of a paid game for the tutorial. The tutorial runs unpaused, under the
    /// HUD that shows its pause, rewind and play icons and the accuracy of a press.
    /// </summary>
    public void ResetPlayers()
    {
        WindowManager.Instance.AddWindow(WindowID.ID.HUDWindow);
        CreatePlayers(GetPlayingIds());
        Unpause();
    }

    /// <summary>
    /// Builds a run: new players and characters, then the level. A demo has one or two
    /// characters at random; a game has the paid players. LevelManager ends the reset paused.
    /// </summary>
    public void Reset(bool i_Demo)
    {
        CreatePlayers(i_Demo ? GetDemoIds() : GetPlayingIds());
        BossManager.Instance.Reset();
        LevelManager.Instance.Reset(i_Demo);
    }

    /// <summary>
    /// Looks the player up by id, not by list index, since a lone player may be player Two.
    /// Null when that player is not in the run.
    /// </summary>
    public Player GetSpecificPlayer(PlayerID i_ID)
    {
        for (int i = 0; i < m_Players.Count; i++)
        {
            if (m_Players[i].Character != null && m_Players[i].Character.m_CharacterId == i_ID)
            {
                return m_Players[i];
            }
        }

        return null;
    }

    public Player GetSpecificPlayer(int i_Index)
    {
        return GetSpecificPlayer((PlayerID)i_Index);
    }

    public int AlivePlayerAmount()
    {
        int l_Count = 0;
        for (int i = 0; i < m_Players.Count; i++)
        {
            if (m_Players[i].Character != null && !m_Players[i].Character.IsDeadOrDying)
            {
                l_Count++;
            }
        }

        return l_Count;
    }

    /// <summary>
    /// A game always has at least one player: player One plays when nobody holds a game.
    /// </summary>
    private List<PlayerID> GetPlayingIds()
    {
        List<PlayerID> l_Ids = new List<PlayerID>();
        if (ArcadeManager.Instance.IsPlayerPlaying(PlayerID.One))
        {
            l_Ids.Add(PlayerID.One);
        }
        if (ArcadeManager.Instance.IsPlayerPlaying(PlayerID.Two))
        {
            l_Ids.Add(PlayerID.Two);
        }
        if (l_Ids.Count == 0)
        {
            l_Ids.Add(PlayerID.One);
        }

        return l_Ids;
    }

    private List<PlayerID> GetDemoIds()
    {
        List<PlayerID> l_Ids = new List<PlayerID> { PlayerID.One };
        if (UnityEngine.Random.value < 0.5f)
        {
            l_Ids.Add(PlayerID.Two);
        }

        return l_Ids;
    }

    /// <summary>
    /// The previous characters are destroyed by LevelManager.SetCharacters; the previous Player
    /// assets are destroyed here. Player one answers with the left key, player two with the right.
    /// </summary>
    private void CreatePlayers(List<PlayerID> i_Ids)
    {
        for (int i = 0; i < m_Players.Count; i++)
        {
            Destroy(m_Players[i]);
        }
        m_Players.Clear();

        m_TutorialPopupShown = false;
        m_IsRewinding = false;
        m_CharacterContainer.position = m_CharacterContainerStartPosition;

        List<Character> l_Characters = new List<Character>();
        if (m_CharacterPrefab == null)
        {
            Debug.LogError("GameplayManager: no character prefab, the run has no players");
        }
        else
        {
            for (int i = 0; i < i_Ids.Count; i++)
            {
                Character l_Character = Instantiate(m_CharacterPrefab, m_CharacterContainer);
                PlayerInputKey l_Key = i_Ids[i] == PlayerID.One ? new PlayerInputKey(GetLeftKeyDown) : new PlayerInputKey(GetRightKeyDown);

                Player l_Player = ScriptableObject.CreateInstance<Player>();
                l_Player.Init((int)i_Ids[i], l_Key, l_Character);

                m_Players.Add(l_Player);
                l_Characters.Add(l_Character);
            }
        }

        LevelManager.Instance.SetCharacters(l_Characters);
    }

    private static bool GetLeftKeyDown()
    {
        return DRAVATROInputManager.Instance.GetLeftKeyDown();
    }

    private static bool GetRightKeyDown()
    {
        return DRAVATROInputManager.Instance.GetRightKeyDown();
    }

    #endregion Players

    #region Tutorial

    /// <summary>
    /// Forwards the tutorial presses, and once every character has either passed or failed,
    /// pauses the tutorial (the HUD's pause icon) and asks the failed players to press: this is
    /// the only opener of the retry popup, which calls EndTutorial once answered.
    /// </summary>
    private void UpdateTutorial()
    {
        if (m_IsPaused)
        {
            return;
        }

        bool l_AllOver = true;
        bool l_AnyFailed = false;
        for (int i = 0; i < m_Players.Count; i++)
        {
            Character l_Character = m_Players[i].Character;
            if (l_Character == null)
            {
                continue;
            }

            m_Players[i].GetTutorialInput();

            if (l_Character.IsTutoFailed)
            {
                l_AnyFailed = true;
            }
            else if (!l_Character.m_TutorialDone)
            {
                l_AllOver = false;
            }
        }

        if (l_AnyFailed && l_AllOver && !m_TutorialPopupShown)
        {
            OpenTutorialPopup();
        }
    }

    private void OpenTutorialPopup()
    {
        m_TutorialPopupShown = true;
        Pause();
        SetupTutoImage(0);

        WindowManager.Instance.AddWindow(WindowID.ID.TutorialPopup);
        TutorialPopup l_Popup = WindowManager.Instance.GetWindow(WindowID.ID.TutorialPopup) as TutorialPopup;
        if (l_Popup == null)
        {
            // Without the popup nobody could answer; the retry starts at once.
            EndTutorial();
            return;
        }

        l_Popup.Setup(m_Players.Count);
    }

    /// <summary>
    /// Called once every failed player has answered the popup ("try again"): the tutorial rewinds
    /// (LevelManager.TutorialReverse, the HUD's rewind icon) while still paused; the end of the
    /// failed heroes' rewind clip (ReturnToReverseRun) plays it again.
    /// </summary>
    public void EndTutorial()
    {
        WindowManager.Instance.RemoveWindow(WindowID.ID.TutorialPopup);

        if (m_IsRewinding)
        {
            return;
        }

        SetupTutoImage(1);
        LevelManager.Instance.TutorialReverse();
    }

    /// <summary>
    /// Called by LevelManager.TutorialReverse: each call flips the failed characters' animators
    /// between the rewind clip and the tutorial clip played again, so two calls restore them.
    /// </summary>
    public void ReversePlayersAnimator()
    {
        m_IsRewinding = !m_IsRewinding;

        for (int i = 0; i < m_Players.Count; i++)
        {
            Character l_Character = m_Players[i].Character;
            if (l_Character == null || !l_Character.IsTutoFailed)
            {
                continue;
            }

            if (m_IsRewinding)
            {
                l_Character.m_Animator.SetTrigger(REWIND_TRIGGER);
            }
            else
            {
                l_Character.RetryTutorial();
            }
        }
    }

    /// <summary>
    /// Animation event at the end of the hero's rewind clip: the scroll and the animators run
    /// forwards again, and the tutorial plays (the HUD's play icon). The retry is the last try.
    /// </summary>
    public void ReturnToReverseRun()
    {
        if (!m_IsRewinding)
        {
            return;
        }

        LevelManager.Instance.TutorialReverse();
        SetupTutoImage(2);
        Unpause();
    }

    private void SetupTutoImage(int i_State)
    {
        HUDWindow l_Hud = WindowManager.Instance.GetWindow<HUDWindow>();
        if (l_Hud != null)
        {
            l_Hud.SetupTutoImage(i_State);
        }
    }

    #endregion Tutorial
}
