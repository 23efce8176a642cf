using System;
using UnityEngine;
using DRAVATRO;

/// <summary>
/// The cabinet economy above KaboomManager: coins and the players holding a game, ticket payout,
/// the error popup (feeder empty, feeder error, too many credits), the button lamps and the
/// difficulty change at the end of a game.
/// </summary>
public class ArcadeManager : DRAVATRO.Singleton<ArcadeManager>
{
    public enum ErrorType
    {
        FeederError,
        OutOfTickets,
        TooManyCredits,
    }

    /// <summary>
    /// Coins of counters one and two from which the credits warning shows; the same bound as
    /// OperatorMenu.CheckCoins, whose flag never goes down again on its own.
    /// </summary>
    private const int TOO_MANY_CREDITS_COUNT = 40;
    private const int PLAYER_COUNT = 2;
    private const int SELECT_LIGHT = PLAYER_COUNT;

    public bool m_InAttractMode;

    /// <summary>
    /// Output of the select button lamp; none (0) when the cabinet has no such lamp wired.
    /// </summary>
    public KaboomOutput.Output m_SelectLightOutput;
    public float m_LightBlinkPeriod = 0.5f;

    private Action<ushort, ushort> m_OnCoinReceived;
    private readonly bool[] m_IsPlaying = new bool[PLAYER_COUNT];

    private bool m_HasError;
    private ErrorType m_Error;

    // Lamps: players one and two, then select. Wanted state and what the board shows now.
    private readonly bool[] m_LightOn = new bool[PLAYER_COUNT + 1];
    private readonly bool[] m_LightBlink = new bool[PLAYER_COUNT + 1];
    private readonly bool[] m_LightShown = new bool[PLAYER_COUNT + 1];
    private float m_BlinkTimer;
    private bool m_BlinkPhase;

    #region Mono

    private void Start()
    {
        KaboomManager.Instance.RegisterOnCoinEventCallback(OnCoinEvent);
        KaboomManager.Instance.RegisterOnFeederEmptyEventCallback(OnFeederEmpty);
        KaboomManager.Instance.RegisterOnFeederErrorEventCallback(OnFeederError);
        KaboomManager.Instance.RegisterOnFourFeedersEmptyEventCallback(OnFourFeedersEmpty);
        OperatorMenu.Instance.RegisterOperatorPopupOpen(OnOperatorPopupOpen);
    }

    public override void OnDestroy()
    {
        if (KaboomManager.Exists())
        {
            KaboomManager.Instance.UnregisterOnCoinEventCallback(OnCoinEvent);
            KaboomManager.Instance.UnregisterOnFeederEmptyEventCallback(OnFeederEmpty);
            KaboomManager.Instance.UnregisterOnFeederErrorEventCallback(OnFeederError);
            KaboomManager.Instance.UnregisterOnFourFeedersEmptyEventCallback(OnFourFeedersEmpty);
        }

        if (OperatorMenu.Exists())
        {
            OperatorMenu.Instance.UnregisterOperatorPopupOpen(OnOperatorPopupOpen);
        }

        base.OnDestroy();
    }

    private void Update()
    {
        m_BlinkTimer += Time.unscaledDeltaTime;
        if (m_BlinkTimer >= m_LightBlinkPeriod)
        {
            m_BlinkTimer = 0f;
            m_BlinkPhase = !m_BlinkPhase;
        }

        for (int i = 0; i < m_LightOn.Length; i++)
        {
            WriteLight(i, m_LightOn[i] && (!m_LightBlink[i] || m_BlinkPhase));
        }
    }

    #endregion Mono

    #region Coins and players

    public void RegisterCoinReceived(Action<ushort, ushort> i_Callback)
    {
        m_OnCoinReceived += i_Callback;
    }

    public void UnregisterCoinReceived(Action<ushort, ushort> i_Callback)
    {
        m_OnCoinReceived -= i_Callback;
    }

    /// <summary>
    /// The deltas of the two player counters go to the listeners, which read the totals from
    /// KaboomManager. Every coin is booked as a credit.
    /// </summary>
    private void OnCoinEvent(ushort i_Coin1, ushort i_Coin2, ushort i_Coin3, ushort i_Coin4)
    {
        if ((i_Coin1 != 0 || i_Coin2 != 0) && m_OnCoinReceived != null)
        {
            m_OnCoinReceived(i_Coin1, i_Coin2);
        }

        int l_Coins = i_Coin1 + i_Coin2 + i_Coin3 + i_Coin4;
        if (l_Coins > 0)
        {
            OperatorMenu.Instance.AddCredits(l_Coins);
        }

        // Shown between games only; a coin during play shows it at the next coin in attract.
        OperatorMenu.Instance.CheckCoins();
        ushort l_Coin1 = 0;
        ushort l_Coin2 = 0;
        KaboomManager.Instance.GetCoinCount(ref l_Coin1, ref l_Coin2);
        if (m_InAttractMode && OperatorMenu.Instance.TooManyCredits && l_Coin1 + l_Coin2 >= TOO_MANY_CREDITS_COUNT)
        {
            RaiseError(ErrorType.TooManyCredits);
        }
    }

    public int GetPlayerCoinAmount(PlayerID i_ID)
    {
        return KaboomManager.Instance.GetCoinCount(i_ID);
    }

    public int GetTotalCoinCount()
    {
        return KaboomManager.Instance.GetTotalCoinCount();
    }

    /// <summary>
    /// Zeroes both player counters and the players, then tells the operator menu's listeners.
    /// </summary>
    public void ClearCredits()
    {
        KaboomManager.Instance.SetCoinCount((ushort)0, (ushort)0);
        ResetPlayers();

        if (m_HasError && m_Error == ErrorType.TooManyCredits)
        {
            ClearError(true);
        }

        OperatorMenu.Instance.OnCreditsCleared();
    }

    /// <summary>
    /// Players readied by the window itself (free play, bots, a paid game) hold a game from then
    /// on, until ResetPlayers.
    /// </summary>
    public void CreatePlayerReadyCallback(AttractModeWindow i_Window)
    {
        i_Window.m_OnPlayerReady += OnPlayerReady;
    }

    public void RemovePlayerReadyCallback(AttractModeWindow i_Window)
    {
        i_Window.m_OnPlayerReady -= OnPlayerReady;
    }

    private void OnPlayerReady(PlayerID i_ID)
    {
        if ((int)i_ID < PLAYER_COUNT)
        {
            m_IsPlaying[(int)i_ID] = true;
        }
    }

    public void ResetPlayers()
    {
        for (int i = 0; i < PLAYER_COUNT; i++)
        {
            m_IsPlaying[i] = false;
        }
    }

    /// <summary>
    /// A paid game: the player's counter holds at least CreditsPerGame (equal is enough). In free
    /// play coins ready nobody; the players press their button instead.
    /// </summary>
    public void SetPlayerReady(PlayerID i_ID)
    {
        if ((int)i_ID < PLAYER_COUNT && !OperatorMenu.Instance.IsFreeGameMode &&
            GetPlayerCoinAmount(i_ID) >= OperatorMenu.Instance.CreditsPerGame)
        {
            m_IsPlaying[(int)i_ID] = true;
        }
    }

    /// <summary>
    /// After the operator menu: in paid play the counters decide again, since credits or the
    /// price may have changed.
    /// </summary>
    public void CheckIfPlayerIsReady()
    {
        if (OperatorMenu.Instance.IsFreeGameMode)
        {
            return;
        }

        for (int i = 0; i < PLAYER_COUNT; i++)
        {
            m_IsPlaying[i] = GetPlayerCoinAmount((PlayerID)i) >= OperatorMenu.Instance.CreditsPerGame;
        }
    }

    public bool IsPlayerPlaying(PlayerID i_ID)
    {
        return (int)i_ID < PLAYER_COUNT && m_IsPlaying[(int)i_ID];
    }

    public bool BothPlayerPlaying()
    {
        return m_IsPlaying[0] && m_IsPlaying[1];
    }

    /// <summary>
    /// With sharing on, a player without a game joins on the other player's surplus: the missing
    /// credits move from the other counter, so both counters pay their game at the end.
    /// i_ID 0 is the left player (One), 1 the right (Two).
    /// </summary>
    public bool ShareCredits(int i_ID)
    {
        if (!CanShareCredits(i_ID))
        {
            return false;
        }

        int l_Other = 1 - i_ID;
        int l_Missing = OperatorMenu.Instance.CreditsPerGame - GetPlayerCoinAmount((PlayerID)i_ID);

        KaboomManager.Instance.SetCoinCount(i_ID, (ushort)(GetPlayerCoinAmount((PlayerID)i_ID) + l_Missing));
        KaboomManager.Instance.SetCoinCount(l_Other, (ushort)(GetPlayerCoinAmount((PlayerID)l_Other) - l_Missing));
        m_IsPlaying[i_ID] = true;

        return true;
    }

    private bool CanShareCredits(int i_ID)
    {
        if (i_ID < 0 || i_ID >= PLAYER_COUNT || m_IsPlaying[i_ID] ||
            OperatorMenu.Instance.IsFreeGameMode || !OperatorMenu.Instance.IsCreditsSharingEnabled)
        {
            return false;
        }

        int l_Cost = OperatorMenu.Instance.CreditsPerGame;
        int l_Missing = l_Cost - GetPlayerCoinAmount((PlayerID)i_ID);

        return GetPlayerCoinAmount((PlayerID)(1 - i_ID)) >= l_Cost + l_Missing;
    }

    #endregion Coins and players

    #region Tickets

    /// <summary>
    /// End of game, both players. A single-feeder cabinet pays both amounts from its one feeder.
    /// </summary>
    public void GiveTickets(ushort i_Tickets1, ushort i_Tickets2, bool i_Finalize)
    {
        KaboomManager l_Kaboom = KaboomManager.Instance;
        switch (l_Kaboom.m_KaboomBoard)
        {
            case KaboomManager.KaboomBoard.KaboomAdrioFxPlusTwoFeeders:
                l_Kaboom.GiveTickets(i_Tickets1, i_Tickets2, i_Finalize);
                break;

            case KaboomManager.KaboomBoard.KaboomAdrioFxPlusFourFeeders:
                l_Kaboom.GiveTicketsToFeeder(0, i_Tickets1, i_Finalize);
                l_Kaboom.GiveTicketsToFeeder(1, i_Tickets2, i_Finalize);
                break;

            default:
                l_Kaboom.GiveTickets((ushort)(i_Tickets1 + i_Tickets2), 0, i_Finalize);
                break;
        }

        OperatorMenu.Instance.AddTickets(i_Tickets1 + i_Tickets2);
    }

    /// <summary>
    /// Continuous feed during play, one player.
    /// </summary>
    public void GiveTickets(PlayerID i_ID, ushort i_Tickets, bool i_Finalize)
    {
        if (i_ID == PlayerID.One)
        {
            GiveTickets(i_Tickets, (ushort)0, i_Finalize);
        }
        else if (i_ID == PlayerID.Two)
        {
            GiveTickets((ushort)0, i_Tickets, i_Finalize);
        }
    }

    /// <summary>
    /// On the four-feeder cabinet the players are owed what their feeders (0 and 1) still owe.
    /// </summary>
    public void GetTicketsOwed(ref ushort i_Tickets1, ref ushort i_Tickets2)
    {
        KaboomManager l_Kaboom = KaboomManager.Instance;
        if (l_Kaboom.m_KaboomBoard == KaboomManager.KaboomBoard.KaboomAdrioFxPlusFourFeeders)
        {
            l_Kaboom.GetTicketsOwed(0, ref i_Tickets1);
            l_Kaboom.GetTicketsOwed(1, ref i_Tickets2);
        }
        else
        {
            l_Kaboom.GetTicketsOwed(ref i_Tickets1, ref i_Tickets2);
        }
    }

    public bool IsTicketFeederBusy()
    {
        return KaboomManager.Instance.IsTicketFeederBusy();
    }

    /// <summary>
    /// The feeder starts over, so a feeder error is over too.
    /// </summary>
    public void ResetTicketFeeder(bool i_FullReset)
    {
        KaboomManager.Instance.ResetTicketFeeder(i_FullReset);

        if (m_HasError && m_Error != ErrorType.TooManyCredits)
        {
            ClearError(true);
        }
    }

    #endregion Tickets

    #region Errors

    private void OnFeederEmpty()
    {
        RaiseError(ErrorType.OutOfTickets);
    }

    private void OnFeederError()
    {
        RaiseError(ErrorType.FeederError);
    }

    private void OnFourFeedersEmpty(bool i_Empty1, bool i_Empty2, bool i_Empty3, bool i_Empty4)
    {
        if (i_Empty1 || i_Empty2 || i_Empty3 || i_Empty4)
        {
            RaiseError(ErrorType.OutOfTickets);
        }
    }

    /// <summary>
    /// True while an error waits for the attendant. An empty feeder that has been refilled clears
    /// itself here; the board then feeds what it still owes. A popup lost meanwhile (a closing one
    /// removes the newest of its id when its fade ends) comes back.
    /// </summary>
    public bool CheckFeederForErrors()
    {
        if (m_HasError && m_Error == ErrorType.OutOfTickets && !KaboomManager.Instance.IsTicketFeederEmpty())
        {
            ClearError(true);
        }

        if (m_HasError && WindowManager.Instance.GetWindow(WindowID.ID.ErrorPopup) == null)
        {
            RaiseError(m_Error);
        }

        return m_HasError;
    }

    /// <summary>
    /// Also true for the credits warning, so that the operator key acknowledges it first.
    /// </summary>
    public bool FeederHasError()
    {
        return m_HasError;
    }

    /// <summary>
    /// Operator key while the popup is up: it closes (when asked) and the error is acknowledged.
    /// </summary>
    public void CloseFeederError(bool i_ClosePopup)
    {
        AcknowledgeError(i_ClosePopup);
    }

    /// <summary>
    /// Operator key while no popup is up: the error is acknowledged.
    /// </summary>
    public void OnErrorPopupClose()
    {
        AcknowledgeError(false);
    }

    /// <summary>
    /// The attendant has seen it: the credits warning goes away (a further coin brings it back),
    /// and a feeder has its error flags cleared so it feeds again (or reports again).
    /// </summary>
    private void AcknowledgeError(bool i_ClosePopup)
    {
        if (m_HasError && m_Error != ErrorType.TooManyCredits)
        {
            KaboomManager.Instance.ResetTicketFeeder(false);
        }

        ClearError(i_ClosePopup);
    }

    /// <summary>
    /// A feeder error is never replaced by the credits warning.
    /// </summary>
    private void RaiseError(ErrorType i_Error)
    {
        if (m_HasError && i_Error == ErrorType.TooManyCredits && m_Error != ErrorType.TooManyCredits)
        {
            return;
        }

        m_HasError = true;
        m_Error = i_Error;

        WindowManager.Instance.AddWindow(WindowID.ID.ErrorPopup);
        ErrorPopup l_Popup = WindowManager.Instance.GetWindow(WindowID.ID.ErrorPopup) as ErrorPopup;
        if (l_Popup != null)
        {
            l_Popup.Setup(i_Error);
        }
    }

    private void ClearError(bool i_ClosePopup)
    {
        m_HasError = false;

        if (i_ClosePopup)
        {
            WindowManager.Instance.RemoveWindow(WindowID.ID.ErrorPopup);
        }
    }

    /// <summary>
    /// Opening the operator menu acknowledges the credits warning.
    /// </summary>
    private void OnOperatorPopupOpen()
    {
        if (m_HasError && m_Error == ErrorType.TooManyCredits)
        {
            ClearError(true);
        }
    }

    #endregion Errors

    #region Difficulty

    /// <summary>
    /// Once per player at the end of a game: a beaten boss (the jackpot) raises the difficulty,
    /// any other game lowers it one step.
    /// </summary>
    public void CheckForDifficultyChange(PlayerID i_ID)
    {
        if (ScoreManager.Instance.GetPlayerScoreInfos(i_ID).HasWonJackpot)
        {
            DifficultyManager.Instance.IncreaseDifficulty();
        }
        else
        {
            DifficultyManager.Instance.DecreaseDifficulty();
        }
    }

    #endregion Difficulty

    #region Lights

    public void SetOutput(KaboomOutput.Output i_Mask)
    {
        KaboomManager.Instance.SetOutput(i_Mask);
    }

    public void ClearOutput(KaboomOutput.Output i_Mask)
    {
        KaboomManager.Instance.ClearOutput(i_Mask);
    }

    /// <summary>
    /// A player's button lit alone is the call to press it (a ghost in reach, a boss prompt), so it
    /// is also logged: not every board has lamps.
    /// </summary>
    public void OpenPlayerLight(PlayerID i_ID, bool i_Blink)
    {
        if ((int)i_ID < PLAYER_COUNT)
        {
            SetLight((int)i_ID, true, i_Blink);
            Debug.Log("Player " + ((int)i_ID + 1) + ": press" + (i_Blink ? " repeatedly" : " now"));
        }
    }

    public void ClearPlayerLight(PlayerID i_ID)
    {
        if ((int)i_ID < PLAYER_COUNT)
        {
            SetLight((int)i_ID, false, false);
        }
    }

    public void OpenAllPlayerLight(bool i_Blink)
    {
        for (int i = 0; i < PLAYER_COUNT; i++)
        {
            SetLight(i, true, i_Blink);
        }
    }

    public void ClearAllPlayerLight()
    {
        for (int i = 0; i < PLAYER_COUNT; i++)
        {
            SetLight(i, false, false);
        }
    }

    public void OpenSelectLight(bool i_Blink)
    {
        SetLight(SELECT_LIGHT, true, i_Blink);
    }

    public void ClearSelectLight()
    {
        SetLight(SELECT_LIGHT, false, false);
    }

    public void ClearAllButtonsLight()
    {
        ClearAllPlayerLight();
        ClearSelectLight();
    }

    /// <summary>
    /// The buttons of the players holding a game stay lit; the others go dark.
    /// </summary>
    public void SetReadyLights()
    {
        for (int i = 0; i < PLAYER_COUNT; i++)
        {
            SetLight(i, m_IsPlaying[i], false);
        }
    }

    /// <summary>
    /// A player who can join on shared credits sees the button blink.
    /// </summary>
    public void CheckCreditSharingLight()
    {
        for (int i = 0; i < PLAYER_COUNT; i++)
        {
            if (CanShareCredits(i))
            {
                SetLight(i, true, true);
            }
        }
    }

    private void SetLight(int i_Light, bool i_On, bool i_Blink)
    {
        m_LightOn[i_Light] = i_On;
        m_LightBlink[i_Light] = i_Blink;
        WriteLight(i_Light, i_On);
    }

    /// <summary>
    /// Player lamps are the board's player-light bits (0x1 player one, 0x2 player two).
    /// </summary>
    private void WriteLight(int i_Light, bool i_On)
    {
        if (m_LightShown[i_Light] == i_On)
        {
            return;
        }
        m_LightShown[i_Light] = i_On;

        if (i_Light == SELECT_LIGHT)
        {
            if (m_SelectLightOutput != 0)
            {
                if (i_On)
                {
                    KaboomManager.Instance.SetOutput(m_SelectLightOutput);
                }
                else
                {
                    KaboomManager.Instance.ClearOutput(m_SelectLightOutput);
                }
            }
            return;
        }

        KaboomOutput.OutputPlayerLight l_Mask = (KaboomOutput.OutputPlayerLight)(1 << i_Light);
        if (i_On)
        {
            KaboomManager.Instance.SetPlayerLight(l_Mask);
        }
        else
        {
            KaboomManager.Instance.ClearPlayerLight(l_Mask);
        }
    }

    #endregion Lights
}
