/*
 * Runs the arcade attract screen: a state machine moves between an idle menu that waits for coins
 * or, in free mode, start presses, a demo that runs when the menu timer expires, and a ready
 * countdown that launches the game. Start registers coin, operator-popup and clear-credit
 * callbacks with ArcadeManager and OperatorMenu, and OnDestroy unregisters them. Update ticks the
 * state machine, and builds it first if it is missing. Coin events and player readiness push the
 * machine into MenuPlayerReady, which counts m_WaitTimer and m_ReadyTimer down and then goes
 * through Transition to StartGame, where GameplayManager receives a TutorialState. The states
 * share the per-player ready flags, the timers (-1 means unset) and m_Mode, which tells
 * GoToMenuMode whether a demo has to be stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVATRO;
using DRAVATRO.AI;
using DRAVATRO_Audio;
using GarleRex;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AttractModeWindow : BaseWindow
{
  /// <summary>
  /// Once the wait countdown is at or below this many seconds, OnMenuPlayerReadyUpdate clears
  /// IsVisible.
  /// </summary>
  private const float LOCKINPUTTIME = 0.1f;
  /// <summary>
  /// Upper limit put on m_WaitTimer once both players are playing, and the ready time granted after
  /// credits are shared.
  /// </summary>
  private const float BOTHPLAYERREADYWAITTIMER = 3f;
  /// <summary>
  /// Starting value of the ready timer; a coin that arrives while both players are already playing
  /// resets the timer to this value.
  /// </summary>
  private const float ALLPLAYERSREADYTIMER = 11f;
  /// <summary>
  /// Static flag. Awake sets it true, and OnDestroy clears it; it is also cleared when the wait
  /// countdown reaches LOCKINPUTTIME.
  /// </summary>
  public static bool IsVisible;
  [Header("Gameobjects")]
  public List<GameObject> m_TicketsReference = new List<GameObject>();
  public Animator m_SpiderSenseOne;
  public Animator m_SpiderSenseTwo;
  public Image m_SpiderSenseOneImage;
  public Image m_SpiderSenseTwoImage;
  /// <summary>
  /// Entries are indexed by (int)PlayerID in UpdateSpiderSensePosition, while
  /// m_FXSpiderSensePositions is indexed by play mode.
  /// </summary>
  public RectTransform[] m_FxSpiderSense;
  public Vector3[] m_FXSpiderSensePositions;
  public Rect m_Constraints;
  /// <summary>
  /// GetFollower indexes this array by (int)m_CharacterId, so it needs one entry for each character
  /// id.
  /// </summary>
  public TargetFollower[] m_PlayerFollowers;
  public PlayerAttractDisplay m_Player1Display;
  public PlayerAttractDisplay m_Player2Display;
  public GameObject m_Waiting;
  public GameObject m_MenuGameobject;
  public GameObject m_BgGameobject;
  public GameObject m_TopGameobject;
  public GameObject m_DemoGameobject;
  public GameObject m_CallToAction;
  [Header("Coins")]
  public Text m_WaitingCounter;
  public Text m_LabelInsertCredits;
  public TextMeshProUGUI m_LabelInsertCreditsDemo;
  /// <summary>
  /// All values are in seconds: the ready countdown, the idle menu time before the demo, and the
  /// demo length.
  /// </summary>
  [Header("Timers")] public float m_WaitPlayerTime = 10f;
  public float m_MenuTime = 10f;
  public float m_DemoTime = 30f;
  [Header("Animation")] public Animator m_WindowAnimator;
  /// <summary>
  /// When true, the bot skips auto-readying players in MenuIdle so the demo can run; it is
  /// re-rolled with a 1-in-3 chance each time the menu timer restarts.
  /// </summary>
  private bool m_BotDemo;
  /// <summary>
  /// In bot mode, readies one random player per tick instead of both players.
  /// </summary>
  private bool m_BotSinglePlayer = true;
  /// <summary>
  /// Last whole second shown, so the text and the countdown sound change only when the integer
  /// changes; 9.98 and then 9.01 both show 9.
  /// </summary>
  private int m_LastWaitTimerDisplayed = -1;
  /// <summary>
  /// Set on entering MenuPlayerReady; OnClearCredits uses it to decide whether the waiting panel
  /// and the mode need resetting.
  /// </summary>
  private bool m_ShowCounter;
  [AnimatorParameter("m_WindowAnimator")]
  public string m_TriggerCreditsInserted;

  /// <summary>
  /// Record whether SetPlayerReady ran for each player; CheckForReadyPlayers clears a flag once
  /// ArcadeManager no longer reports that player as playing.
  /// </summary>
  private bool m_SetPlayerOneReady;
  private bool m_SetPlayerTwoReady;

  /// <summary>
  /// Once set, MenuIdle stops counting down toward the demo.
  /// </summary>
  private bool m_HasCoinBeenAdded;
  private ushort m_GameCost;

  /// <summary>
  /// Reference distance for scaling the spider sense; it is 0 when PlaySpiderSenseFX gets no
  /// distance.
  /// </summary>
  private float m_Distance;
  /// <summary>
  /// Vertical offset indexed by the current tile's play mode, so play-mode values must be below 4.
  /// </summary>
  private static readonly float[] m_SpiderSenseOffset = { 10f, -10f, -5f, 0f };
  
  private bool m_DemoMode;
  private AttractMode m_Mode;

  /// <summary>
  /// -1 means unset: UpdateWaitTimer restarts m_ReadyTimer only from -1, and the transition test
  /// ignores a m_WaitTimer of -1.
  /// </summary>
  private float m_AttractTimer = -1f;
  private float m_ReadyTimer = -1f;
  private float m_WaitTimer = -1f;

  private Coroutine m_StartButtonCoroutine;
  
  private StateMachine m_StateMachine;
  /// <summary>
  /// Listener hooks, each null-checked before it is invoked from SetPlayerReady, StartGame,
  /// OnClearCredits and UpdateCreditsDisplay.
  /// </summary>
  public Action<PlayerID> m_OnPlayerReady;
  public Action m_OnAllPlayerReady;
  public Action m_OnPlayerReset;
  public Action m_OnUpdateCreditDisplay;

  private enum AttractMode
  {
    Menu,
    Demo,
    Menu_Forced,
  }

  // FSM
  private enum State
  {
    WindowInitiation,
    MenuIdle,         // I waits for the first coin, switch to AttractMode on timeout
    MenuPlayerReady,  // A coin being added
    Transition,       // Transition between state
    StartGame,
    AttractMode
  }

  protected override void Awake()
  {
    base.Awake();

    IsVisible = true;

    // The waiting panel stays hidden until a ready flag or a playing player turns it on in
    // UpdateCreditsDisplay.
    m_Waiting.SetActive(false);
  }

  protected void Start()
  {
    // The displays get this window before the callbacks are registered, so they exist before any
    // ready event arrives.
    m_Player1Display.Setup(PlayerID.One, this);
    m_Player2Display.Setup(PlayerID.Two, this);

    Singleton<ArcadeManager>.Instance.CreatePlayerReadyCallback(this);
    Singleton<ArcadeManager>.Instance.ResetPlayers();

    CheckForGameobjectToHide();

    Singleton<ArcadeManager>.Instance.ClearAllButtonsLight();
    Singleton<ArcadeManager>.Instance.ClearOutput(KaboomOutput.Output.OUTPUT_8);
    Singleton<ArcadeManager>.Instance.SetOutput((KaboomOutput.Output)0xFF00);

    Singleton<ArcadeManager>.Instance.RegisterCoinReceived(OnCoinAdded);
    Singleton<ArcadeManager>.Instance.m_InAttractMode = true;

    Singleton<OperatorMenu>.Instance.RegisterOperatorPopupClose(OnOperatorClosed);
    Singleton<OperatorMenu>.Instance.RegisterOperatorPopupOpen(OnOperatorOpen);
    Singleton<OperatorMenu>.Instance.RegisterClearCredits(OnClearCredits);
    Singleton<OperatorMenu>.Instance.ChangeAudioVolume();

    // The ready timer gets its start value and the credit label is filled before InitSM, because
    // the first state's entry code reads both.
    m_ReadyTimer = ALLPLAYERSREADYTIMER;
    UpdateCreditsDisplay();
    Singleton<ArcadeManager>.Instance.OpenAllPlayerLight(true);

    InitSM();
  }

  protected override void Update()
  {
    base.Update();

    // If the machine is null on a tick, this tick only builds it, and state updates begin on the
    // next tick.
    if (m_StateMachine != null)
    {
      m_StateMachine.OnUpdate();
    }
    else
    {
      InitSM();
    }
  }

  protected void OnDestroy()
  {
    // Exists checks skip unregistering from a singleton that is already gone.
    if (Singleton<ArcadeManager>.Exists())
    {
      Singleton<ArcadeManager>.Instance.UnregisterCoinReceived(OnCoinAdded);
      Singleton<ArcadeManager>.Instance.RemovePlayerReadyCallback(this);
    }

    if (Singleton<OperatorMenu>.Exists())
    {
      Singleton<OperatorMenu>.Instance.ChangeAudioVolume();
      Singleton<OperatorMenu>.Instance.UnregisterOperatorPopupClose(OnOperatorClosed);
      Singleton<OperatorMenu>.Instance.UnregisterOperatorPopupOpen(OnOperatorOpen);
      Singleton<OperatorMenu>.Instance.UnregisterClearCredits(OnClearCredits);
    }

    IsVisible = false;
  }

  private void CheckForGameobjectToHide()
  {
    // Each reference is shown only when the operator menu is in redemption mode.
    for (int itGameobject = 0; itGameobject < m_TicketsReference.Count; itGameobject++)
    {
      m_TicketsReference[itGameobject].SetActive(Singleton<OperatorMenu>.Instance.IsInRedemptionMode);
    }
  }

  private void InitSM()
  {
    // Transition and StartGame register only entry (LOAD) callbacks and pass control on at once;
    // MenuIdle and AttractMode have only UPDATE callbacks.
    m_StateMachine = new StateMachine();

    // Load Window
    m_StateMachine.AddState((int)State.WindowInitiation);
    m_StateMachine.AddCallback((int)State.WindowInitiation, StateMachine.CallbackType.LOAD, OnWindowInitiationEnter);

    // MenuIdle
    m_StateMachine.AddState((int)State.MenuIdle);
    m_StateMachine.AddCallback((int)State.MenuIdle, StateMachine.CallbackType.UPDATE, OnMenuIdleUpdate);

    // MenuPlayerReady
    m_StateMachine.AddState((int)State.MenuPlayerReady);
    m_StateMachine.AddCallback((int)State.MenuPlayerReady, StateMachine.CallbackType.LOAD, OnMenuPlayerReadyEnter);
    m_StateMachine.AddCallback((int)State.MenuPlayerReady, StateMachine.CallbackType.UPDATE, OnMenuPlayerReadyUpdate);

    // State Transition
    m_StateMachine.AddState((int)State.Transition);
    m_StateMachine.AddCallback((int)State.Transition, StateMachine.CallbackType.LOAD, OnTransitionEnter);

    // Start game
    m_StateMachine.AddState((int)State.StartGame);
    m_StateMachine.AddCallback((int)State.StartGame, StateMachine.CallbackType.LOAD, OnStartGameEnter);

    // Attract
    m_StateMachine.AddState((int)State.AttractMode);
    m_StateMachine.AddCallback((int)State.AttractMode, StateMachine.CallbackType.UPDATE, OnAttractModeUpdate);

    // Entering WindowInitiation runs OnWindowInitiationEnter, which chooses MenuIdle or
    // MenuPlayerReady.
    m_StateMachine.SetState((int)State.WindowInitiation);
  }

  private void SetState(State i_NewState)
  {
    m_StateMachine.SetState((int)i_NewState);
  }

  private void OnWindowInitiationEnter()
  {
    StartAttractLED();

    if (!Singleton<AudioManager>.Instance.IsPlaying(AudioID_Global.amb_menu))
    {
      Singleton<AudioManager>.Instance.Play(AudioID_Global.amb_menu);
    }

    // Roughly one menu cycle in three leaves the bots idle so the demo can start.
    m_BotDemo = UnityEngine.Random.value < 0.33f;

    m_AttractTimer = m_MenuTime;
    m_WaitingCounter.text = string.Empty;

    m_GameCost = (ushort)Singleton<OperatorMenu>.Instance.CreditsPerGame;

    bool redirectToPlayerReady = false;
    // A cost of 0 means free play, which uses the tap prompt instead of a coin or swipe prompt.
    if (m_GameCost > 0)
    {
      // Ensure this text fit within one line for both languages.
      if (Singleton<OperatorMenu>.Instance.PaymentType == OperatorMenu.PAYMENT_TYPE_CREDITS)
      {
        m_LabelInsertCredits.text = Singleton<LocalizationManager>.Instance.GetString(LocID.id_AttractMode_PlayerInsertCreditsSingleLine);
      }
      else
      {
        m_LabelInsertCredits.text = Singleton<LocalizationManager>.Instance.GetString(LocID.id_AttractMode_PlayerSwipeSingleLine);
      }

      // Check coin added during idle screen
      var currentCoinPlayerOne = (ushort)Singleton<ArcadeManager>.Instance.GetPlayerCoinAmount(PlayerID.One);
      var currentCoinPlayerTwo = (ushort)Singleton<ArcadeManager>.Instance.GetPlayerCoinAmount(PlayerID.Two);
      if (currentCoinPlayerOne > 0 || currentCoinPlayerTwo > 0)
      {
        //Update Display & Player Ready State
        OnCoinAdded(currentCoinPlayerOne, currentCoinPlayerTwo);
        Singleton<ArcadeManager>.Instance.CheckCreditSharingLight();
        redirectToPlayerReady = true;
      }
    }
    else
    {
      m_LabelInsertCredits.text = Singleton<LocalizationManager>.Instance.GetString(LocID.id_AttractMode_PlayerTap);
    }

    SetState(redirectToPlayerReady ? State.MenuPlayerReady : State.MenuIdle);
  }

  private void OnMenuIdleUpdate()
  {
    // While preloading, or while the operator menu is active, nothing here advances; in the
    // operator case only the feeder is polled for errors.
    if (PreLoadState.IsCurrent || Singleton<OperatorMenu>.Instance.m_IsOperatorActive)
    {
      if (Singleton<OperatorMenu>.Instance.m_IsOperatorActive)
      {
        Singleton<ArcadeManager>.Instance.CheckFeederForErrors();
      }

      return;
    }

    if (Singleton<OperatorMenu>.Instance.IsFreeGameMode)
    {
      CheckStartInFreeMode();
    }

    // The countdown pauses after a coin arrives or while the feeder reports an error; at zero the
    // state switches to AttractMode and GoToDemoMode resets the timer to m_DemoTime.
    if (!m_HasCoinBeenAdded && !Singleton<ArcadeManager>.Instance.CheckFeederForErrors())
    {
      m_AttractTimer -= Time.deltaTime;
      if (m_AttractTimer <= 0f)
      {
        SetState(State.AttractMode);

        GoToDemoMode();
      }
    }

    // Real players are readied from input or credits; bots ready themselves unless this cycle is a
    // bot demo.
    if (!Singleton<ApplicationManager>.Instance.m_UseBot)
    {
      CheckForReadyPlayers();
    }
    else if (!m_BotDemo)
    {
      if (m_BotSinglePlayer)
      {
        if (UnityEngine.Random.value < 0.5f)
        {
          // SetPlayerReady switches to MenuPlayerReady, so the bot branch leaves MenuIdle on its
          // first tick.
          SetPlayerReady(PlayerID.One);
          m_SetPlayerOneReady = true;
        }
        else
        {
          SetPlayerReady(PlayerID.Two);
          m_SetPlayerTwoReady = true;
        }

        UpdateCreditsDisplay();
      }
      else
      {
        SetPlayerReady(PlayerID.One);
        m_SetPlayerOneReady = true;

        SetPlayerReady(PlayerID.Two);
        m_SetPlayerTwoReady = true;

        UpdateCreditsDisplay();
      }
    }
  }

  private void OnMenuPlayerReadyEnter()
  {
    Singleton<AudioManager>.Instance.Play(AudioID_Global.ui_buttons_slide_in);

    m_ShowCounter = true;

    // The wait countdown starts at m_WaitPlayerTime on each entry.
    m_WaitTimer = m_WaitPlayerTime;
    m_WindowAnimator.SetTrigger(m_TriggerCreditsInserted);
    m_CallToAction.SetActive(false);
  }

  private void OnMenuPlayerReadyUpdate()
  {
    if (PreLoadState.IsCurrent)
    {
      return;
    }
    // Everything pauses while the feeder has an error or the loading window is active.
    if (!Singleton<ArcadeManager>.Instance.FeederHasError() && !LoadingWindow.m_IsActive)
    {
      // Index 0 reacts to the left key and index 1 to the right key; a press tries to share
      // credits with that player.
      UpdateControls(0);
      UpdateControls(1);

      UpdateWaitTimer();

      if (Singleton<DRAVATROInputManager>.Instance.GetSelectKeyDown())
      {
        // Select starts the game at once by zeroing both timers, unless the operator popup is
        // open.
        bool isInOperatorMenu = Singleton<WindowManager>.Instance.GetWindow(WindowID.ID.OperatorPopup) != null;
        if (!isInOperatorMenu)
        {
          m_WaitTimer = 0f;
          m_ReadyTimer = 0f;
        }
      }

      if (m_WaitTimer <= LOCKINPUTTIME)
      {
        IsVisible = false;
      }

      // The machine moves on when the wait countdown expires, ignoring an unset -1, or when both
      // players are ready and the ready timer has run out. For example, with m_WaitPlayerTime at
      // 10, a second player joining caps the wait at 3 seconds.
      if (m_WaitTimer != -1f && m_WaitTimer <= 0f ||
          m_SetPlayerOneReady && m_SetPlayerTwoReady && m_ReadyTimer <= 0f)
      {
        SetState(State.Transition);
      }

      CheckForReadyPlayers();

      // If neither player is playing any more, the menu returns to idle with a fresh menu timer
      // and a new bot roll.
      if (!Singleton<ArcadeManager>.Instance.IsPlayerPlaying(PlayerID.One) &&
          !Singleton<ArcadeManager>.Instance.IsPlayerPlaying(PlayerID.Two))
      {
        m_BotDemo = UnityEngine.Random.value < 0.33f;
        m_AttractTimer = m_MenuTime;
        m_StateMachine.SetState((int)State.MenuIdle);
      }
    }
  }

  private void UpdateWaitTimer()
  {
    // The ready timer restarts at 11 seconds only when it is unset and the two players are not
    // both playing.
    if (m_ReadyTimer == -1f && !Singleton<ArcadeManager>.Instance.BothPlayerPlaying())
    {
      m_ReadyTimer = ALLPLAYERSREADYTIMER;
    }

    // A second player joining can only shorten the wait to 3 seconds; it never lengthens it.
    if (Singleton<ArcadeManager>.Instance.BothPlayerPlaying() && m_WaitTimer > BOTHPLAYERREADYWAITTIMER)
    {
      m_WaitTimer = BOTHPLAYERREADYWAITTIMER;
    }

    // Both timers freeze while the operator menu is active.
    if (!Singleton<OperatorMenu>.Instance.m_IsOperatorActive)
    {
      if (m_ReadyTimer != -1f)
      {
        m_ReadyTimer -= Time.deltaTime;
      }
      m_WaitTimer -= Time.deltaTime;
      // The value is clamped at 0 so an overrun shows 0; 2.7 seconds shows 2.
      int time = Mathf.FloorToInt(Mathf.Max(m_WaitTimer, 0f));
      if (time != m_LastWaitTimerDisplayed)
      {
        m_LastWaitTimerDisplayed = time;
        m_WaitingCounter.text = m_LastWaitTimerDisplayed.ToString();
        Singleton<AudioManager>.Instance.Play(AudioID_Global.ui_countdown);
      }
    }
  }

  private void OnTransitionEnter()
  {
    // Coming from MenuPlayerReady leads to StartGame, and coming from AttractMode leads to
    // MenuIdle; any other previous state stays in Transition.
    switch (m_StateMachine.PreviousState)
    {
      case (int)State.MenuPlayerReady:
        SetState(State.StartGame);
        break;

      case (int)State.AttractMode:
        SetState(State.MenuIdle);
        break;
    }
  }

  private void OnStartGameEnter()
  {
    StartGame();
  }

  private void OnAttractModeUpdate()
  {
    if (PreLoadState.IsCurrent)
    {
      return;
    }

    // When the operator menu opens, the demo ends and the machine returns to the idle menu.
    if (Singleton<OperatorMenu>.Instance.m_IsOperatorActive)
    {
      GoToMenuMode(AttractMode.Menu);
      SetState(State.MenuIdle);

      return;
    }

    // The demo timer pauses while the operator popup window exists.
    bool isInOperatorMenu = Singleton<WindowManager>.Instance.GetWindow(WindowID.ID.OperatorPopup) != null;
    if (!isInOperatorMenu)
    {
      m_AttractTimer -= Time.deltaTime;
    }

    CheckForReadyPlayers();

    // When the demo time ends, Transition routes back to MenuIdle, GoToMenuMode stops the demo
    // because m_Mode is still Demo, and the menu timer restarts.
    if (m_AttractTimer <= 0f)
    {
      SetState(State.Transition);

      m_BotDemo = UnityEngine.Random.value < 0.33f;

      GoToMenuMode(AttractMode.Menu);
      m_AttractTimer = m_MenuTime;
    }
  }

  /// <summary>
  /// Registered with ArcadeManager. Per-player counts are read again from KaboomManager, and each
  /// player whose count reaches CreditsPerGame is readied; with a cost of 2, counts of 3 and 1
  /// ready only player one.
  /// </summary>
  private void OnCoinAdded(ushort aUn16CoinCount1, ushort aUn16CoinCount2)
  {
    Singleton<AudioManager>.Instance.Play(AudioID_Global.ui_credit_insert);

    // From start in DEMO Mode, coins might be added but both players are playing the game
    if (Singleton<ArcadeManager>.Instance.BothPlayerPlaying())
    {
      m_ReadyTimer = ALLPLAYERSREADYTIMER;
    }

    // In free mode the state stays at MenuIdle, where start presses, not coins, begin play.
    SetState(Singleton<OperatorMenu>.Instance.IsFreeGameMode ? State.MenuIdle : State.MenuPlayerReady);

    m_WaitTimer = m_WaitPlayerTime;

    m_GameCost = (ushort)Singleton<OperatorMenu>.Instance.CreditsPerGame;
    UpdateCreditsDisplay();

    ushort playerOneCoin = 0;
    ushort playerTwoCoin = 0;

    Singleton<KaboomManager>.Instance.GetCoinCount(ref playerOneCoin, ref playerTwoCoin);
    if (playerOneCoin >= Singleton<OperatorMenu>.Instance.CreditsPerGame)
    {
      Singleton<ArcadeManager>.Instance.SetPlayerReady(PlayerID.One);
    }

    if (playerTwoCoin >= Singleton<OperatorMenu>.Instance.CreditsPerGame)
    {
      Singleton<ArcadeManager>.Instance.SetPlayerReady(PlayerID.Two);
    }

    // A coin inserted during the demo ends it.
    if (Singleton<GameplayManager>.Instance.CurrentState is DemoState)
    {
      StopDemoGame();
    }

    m_HasCoinBeenAdded = true;
  }

  private void CheckStartInFreeMode()
  {
    bool redirectToPlayerReady = false;

    // Only a player who is not already playing can be readied by a key press.
    if (!Singleton<ArcadeManager>.Instance.IsPlayerPlaying(PlayerID.One) &&
        Singleton<DRAVATROInputManager>.Instance.GetLeftKeyDown())
    {
      SetPlayerReady(PlayerID.One);
      redirectToPlayerReady = true;
    }

    if (!Singleton<ArcadeManager>.Instance.IsPlayerPlaying(PlayerID.Two) &&
        Singleton<DRAVATROInputManager>.Instance.GetRightKeyDown())
    {
      SetPlayerReady(PlayerID.Two);
      redirectToPlayerReady = true;
    }

    // SetPlayerReady has already switched state; this repeats the switch and marks the mode as
    // Menu_Forced.
    if (redirectToPlayerReady)
    {
      SetState(State.MenuPlayerReady);
      GoToMenuMode(AttractMode.Menu_Forced);
    }
  }

  private void GoToMenuMode(AttractMode i_MenuMode)
  {
    // The demo is stopped only when leaving Demo mode, so outside the demo this call only changes
    // m_Mode.
    if (m_Mode == AttractMode.Demo)
    {
      StopDemoGame();
    }

    m_Mode = i_MenuMode;
  }

  private void GoToDemoMode()
  {
    m_Mode = AttractMode.Demo;

    // The attract timer now measures demo length instead of menu time.
    m_AttractTimer = m_DemoTime;

    StartDemoGame();
  }

  private void ShareCredits(int i_ID)
  {
    bool isShared = Singleton<ArcadeManager>.Instance.ShareCredits(i_ID);
    // When ArcadeManager shares the credits, the wait countdown restarts and the other player gets
    // 3 seconds of ready time.
    if (isShared)
    {
      //Back to waiting for ready player
      m_WaitTimer = m_WaitPlayerTime;
      m_ReadyTimer = BOTHPLAYERREADYWAITTIMER; // Ensure we give some time to the other player to press start even if he did not put his coin.

      CheckForReadyPlayers();
    }
  }
  public void OnClearCredits()
  {
    m_GameCost = (ushort)Singleton<OperatorMenu>.Instance.CreditsPerGame;

    // The credits trigger is cleared before IN is set, so the window animates back to its
    // call-to-action layout.
    m_WindowAnimator.ResetTrigger(m_TriggerCreditsInserted);
    m_WindowAnimator.SetTrigger("IN");

    UpdateCreditsDisplay();
    m_CallToAction.SetActive(true);

    if (m_ShowCounter)
    {
      m_ShowCounter = false;
      m_Waiting.SetActive(false);
      
      m_Mode = AttractMode.Menu;
    }

    Singleton<ArcadeManager>.Instance.ClearSelectLight();

    if (m_OnPlayerReset != null)
    {
      m_OnPlayerReset();
    }

    // The machine always ends in MenuIdle, whatever state it was in.
    SetState(State.MenuIdle);
  }

  private void UpdateCreditsDisplay()
  {
    var coinPlayerOne = (ushort)Singleton<ArcadeManager>.Instance.GetPlayerCoinAmount(PlayerID.One);
    var coinPlayerTwo = (ushort)Singleton<ArcadeManager>.Instance.GetPlayerCoinAmount(PlayerID.Two);
    var isPlayerOnePlaying = Singleton<ArcadeManager>.Instance.IsPlayerPlaying(PlayerID.One);
    var isPlayerTwoPlaying = Singleton<ArcadeManager>.Instance.IsPlayerPlaying(PlayerID.Two);

    // In free mode, or when no player has coins, the waiting panel follows the local ready flags;
    // otherwise it follows ArcadeManager's playing state.
    if ((Singleton<OperatorMenu>.Instance.IsFreeGameMode || coinPlayerOne <= 0 && coinPlayerTwo <= 0))
    {
      m_Waiting.SetActive(m_SetPlayerOneReady || m_SetPlayerTwoReady);
    }
    else
    {
      m_Waiting.SetActive(isPlayerOnePlaying || isPlayerTwoPlaying);
    }

    if (m_OnUpdateCreditDisplay != null)
    {
      m_OnUpdateCreditDisplay();
    }

    // Label choice: the tap prompt for a cost of 0, otherwise the insert-credits or swipe prompt,
    // depending on payment type.
    if (m_GameCost <= 0)
    {
      m_LabelInsertCredits.text = Singleton<LocalizationManager>.Instance.GetString(LocID.id_AttractMode_PlayerTap);
    }
    else
    {
      if (Singleton<OperatorMenu>.Instance.PaymentType == OperatorMenu.PAYMENT_TYPE_CREDITS)
      {
        m_LabelInsertCredits.text = Singleton<LocalizationManager>.Instance.GetString(LocID.id_AttractMode_PlayerInsertCreditsSingleLine);
      }
      else
      {
        m_LabelInsertCredits.text = Singleton<LocalizationManager>.Instance.GetString(LocID.id_AttractMode_PlayerSwipeSingleLine);
      }
    }
  }

  private void UpdateControls(int i_ID)
  {
    if ((i_ID == 0 && Singleton<DRAVATROInputManager>.Instance.GetLeftKeyDown()) || (i_ID == 1 && Singleton<DRAVATROInputManager>.Instance.GetRightKeyDown()))
    {
      ShareCredits(i_ID);
    }
  }

  private void CheckForReadyPlayers()
  {
    // In paid mode a player counts as ready once ArcadeManager reports them playing; in free mode
    // a left or right key press readies them.
    if (!m_SetPlayerOneReady &&
        (!Singleton<OperatorMenu>.Instance.IsFreeGameMode && Singleton<ArcadeManager>.Instance.IsPlayerPlaying(PlayerID.One) ||
         Singleton<OperatorMenu>.Instance.IsFreeGameMode && Singleton<DRAVATROInputManager>.Instance.GetLeftKeyDown()))
    {
      SetPlayerReady(PlayerID.One);
      m_SetPlayerOneReady = true;

      UpdateCreditsDisplay();
    }

    if (!m_SetPlayerTwoReady &&
        (!Singleton<OperatorMenu>.Instance.IsFreeGameMode && Singleton<ArcadeManager>.Instance.IsPlayerPlaying(PlayerID.Two) ||
         Singleton<OperatorMenu>.Instance.IsFreeGameMode && Singleton<DRAVATROInputManager>.Instance.GetRightKeyDown()))
    {
      SetPlayerReady(PlayerID.Two);
      m_SetPlayerTwoReady = true;

      UpdateCreditsDisplay();
    }

    // A flag is dropped whenever ArcadeManager does not report that player as playing, so the
    // flags follow its state.
    if (m_SetPlayerOneReady && !Singleton<ArcadeManager>.Instance.IsPlayerPlaying(PlayerID.One))
    {
      m_SetPlayerOneReady = false;
    }

    if (m_SetPlayerTwoReady && !Singleton<ArcadeManager>.Instance.IsPlayerPlaying(PlayerID.Two))
    {
      m_SetPlayerTwoReady = false;
    }
  }

  private void SetPlayerReady(PlayerID i_PlayerID)
  {
    // Lights switch from the per-player pattern to the ready pattern, and the LEDs switch to the
    // insert-coin event.
    Singleton<ArcadeManager>.Instance.OpenSelectLight(true);
    Singleton<ArcadeManager>.Instance.ClearAllPlayerLight();
    Singleton<ArcadeManager>.Instance.SetReadyLights();

    StartInsertCoinLED();

    if (m_OnPlayerReady != null)
    {
      m_OnPlayerReady(i_PlayerID);
    }

    Singleton<AudioManager>.Instance.Play(AudioID_Global.ui_credit_enough);

    // Close forced input window if opened
    if (Singleton<WindowManager>.Instance.GetWindow<LoadingWindow>() != null)
    {
      Singleton<WindowManager>.Instance.GetWindow<LoadingWindow>().Close(true);
      LoadingWindow.m_IsActive = false;
    }

    SetState(State.MenuPlayerReady);
    // StopDemoGame runs even when no demo is playing; it also resets the bot roll and the menu
    // timer.
    StopDemoGame();
  }

  private void StartGame()
  {
    if (m_OnAllPlayerReady != null)
    {
      m_OnAllPlayerReady();
    }

    m_Waiting.SetActive(false);

    Singleton<ArcadeManager>.Instance.SetReadyLights();
    Singleton<ArcadeManager>.Instance.ClearSelectLight();

    Singleton<AudioManager>.Instance.Play(AudioID_Global.ui_startgame);

    // Gameplay leaves this window's control by changing to TutorialState.
    Singleton<GameplayManager>.Instance.ChangeState(new TutorialState());
  }

  private void StartDemoGame()
  {
    // The demo overlay copies the current prompt text, so it must run after the label is set.
    m_LabelInsertCreditsDemo.text = m_LabelInsertCredits.text;

    m_MenuGameobject.SetActive(false);
    m_BgGameobject.SetActive(false);
    m_DemoGameobject.SetActive(true);

    Singleton<GameplayManager>.Instance.ChangeState(new DemoState());
    m_DemoMode = true;

    // Followers attach to the level's characters once DemoState is set.
    SetCharacterFollowers(Singleton<LevelManager>.Instance.Characters);
  }

  public void StopDemoGame()
  {
    // Each non-null level character gets WebKill before gameplay returns to AttractMenuState.
    for (int itCharacter = 0; itCharacter < Singleton<LevelManager>.Instance.Characters.Count; itCharacter++)
    {
      if (Singleton<LevelManager>.Instance.Characters[itCharacter] != null)
      {
        Singleton<LevelManager>.Instance.Characters[itCharacter].WebKill();
      }
    }

    m_MenuGameobject.SetActive(true);
    m_BgGameobject.SetActive(true);
    m_DemoGameobject.SetActive(false);

    Singleton<GameplayManager>.Instance.ChangeState(new AttractMenuState());
    m_DemoMode = false;

    m_BotDemo = UnityEngine.Random.value < 0.33f;
    m_AttractTimer = m_MenuTime;
  }

  private void OnDemoEnd()
  {
    // The demo is stopped and the window is then closed.
    StopDemoGame();

    Close(false);
  }

  public void OnOperatorClosed()
  {
    // Cost, redemption objects, readiness, sharing lights and LEDs are reloaded because operator
    // settings may have changed.
    m_GameCost = (ushort)Singleton<OperatorMenu>.Instance.CreditsPerGame;
    UpdateCreditsDisplay();

    CheckForGameobjectToHide();

    Singleton<ArcadeManager>.Instance.CheckIfPlayerIsReady();
    Singleton<ArcadeManager>.Instance.CheckCreditSharingLight();

    StartAttractLED();
  }

  public void OnOperatorOpen()
  {
    // Run or gameplay audio is swapped for menu ambience and music.
    if (!Singleton<AudioManager>.Instance.IsPlaying(AudioID_Global.amb_menu))
    {
      Singleton<AudioManager>.Instance.Stop(AudioID_Global.amb_run);
      Singleton<AudioManager>.Instance.Play(AudioID_Global.amb_menu);
    }

    if (Singleton<AudioManager>.Instance.IsPlaying(AudioID_Global.mus_gameplay))
    {
      Singleton<AudioManager>.Instance.Stop(AudioID_Global.mus_gameplay);
    }

    if (!Singleton<AudioManager>.Instance.IsPlaying(AudioID_Global.mus_menu))
    {
      Singleton<AudioManager>.Instance.Play(AudioID_Global.mus_menu);
    }

    // StopDemoGame clears m_DemoMode; this branch sets it back to true afterwards.
    if (m_DemoMode)
    {
      StopDemoGame();
      m_DemoMode = true;
    }
  }

  private void StartAttractLED()
  {
    Singleton<LEDManager>.Instance.PlayEvent(Singleton<LEDManager>.Instance.m_AttractModeEvent);
  }

  private void StartInsertCoinLED()
  {
    Singleton<LEDManager>.Instance.PlayEvent(Singleton<LEDManager>.Instance.m_InsertCoinEvent);
  }

  public void SetSpiderSenseOffsetMode(LevelManager.ePlayMode i_PlayMode)
  {
    for (int itSensor = 0; itSensor < m_FxSpiderSense.Length; ++itSensor)
    {
      // Every effect rect gets the same position, chosen by play-mode index.
      m_FxSpiderSense[itSensor].localPosition = m_FXSpiderSensePositions[(int)i_PlayMode];
    }
  }

  public void PlaySpiderSenseFX(PlayerID i_ID, string i_Trigger, float i_Distance = -1f)
  {
    SpiderSenseActivation(i_ID, i_Trigger, i_Distance);
  }

  private void SpiderSenseActivation(PlayerID i_ID, string i_Trigger, float i_Distance)
  {
    Animator animator = i_ID == PlayerID.One ? m_SpiderSenseOne : m_SpiderSenseTwo;

    // A distance of -1 means none was given and is stored as 0.
    m_Distance = i_Distance == -1f ? 0f : i_Distance;
    animator.SetTrigger(i_Trigger);
    UpdateSpiderSensePosition(i_ID, Singleton<LevelManager>.Instance.GetCharacterByID(i_ID).m_SpiderSenseTarget);
  }

  public void UpdateSpiderSenseSize(float i_Distance)
  {
    // Lerp clamps the ratio to the 0 to 1 range; 5 out of 10 gives a scale of 0.5, applied to both
    // players' images.
    var c_Scale = Mathf.Lerp(0f, 1f, i_Distance / m_Distance);
    m_SpiderSenseOneImage.transform.localScale = new Vector3(c_Scale, c_Scale, 1f);
    m_SpiderSenseTwoImage.transform.localScale = new Vector3(c_Scale, c_Scale, 1f);
  }

  public void UpdateSpiderSensePosition(PlayerID i_ID, Transform i_Target)
  {
    // Subtracting half the screen gives a position relative to the centre; on a 1920×1080 screen a
    // target at (1160, 640) maps to (200, 100) plus the play-mode offset.
    m_FxSpiderSense[(int)i_ID].anchoredPosition = (Vector2)Camera.main.WorldToScreenPoint(i_Target.position) - new Vector2(Screen.width / 2, Screen.height / 2) + Vector2.up * m_SpiderSenseOffset[(int)Singleton<LevelManager>.Instance.CurrentTile.m_PlayMode];
  }

  public void SetCharacterFollowers(List<Character> i_Characters)
  {
    // All followers are hidden first, so characters that are skipped keep no stale target.
    m_PlayerFollowers.ForEach(ResetCharacterFollower);
    i_Characters.ForEach(SetCharacterFollower);
  }

  private void ResetCharacterFollower(TargetFollower i_Follower)
  {
    if (i_Follower == null)
    {
      return;
    }

    i_Follower.m_Target = null;
    i_Follower.gameObject.SetActive(false);
  }

  private void SetCharacterFollower(Character i_Character)
  {
    // Dead or dying characters are skipped, so their follower stays hidden.
    if (i_Character.IsDeadOrDying)
    {
      return;
    }

    TargetFollower follower = GetFollower(i_Character);

    // The follower tracks the character's hover-stats target, kept within m_Constraints.
    follower.m_Target = i_Character.m_HoverStatsTarget;
    follower.m_Constraints = m_Constraints;
    follower.m_ApplyConstraints = true;

    i_Character.RefreshHoverStats(true);
    follower.gameObject.SetActive(true);
  }

  private TargetFollower GetFollower(Character i_Character)
  {
    return m_PlayerFollowers[(int)i_Character.m_CharacterId];
  }
}
