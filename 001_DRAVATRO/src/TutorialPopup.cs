/*
 * Shows a tutorial-failure popup that tells each failed player whether they pressed too soon or
 * too late, then waits for them to retry. Setup picks the single or two-player layout from the
 * player count and fills texts from the characters in GameplayManager.Players. It also schedules
 * each try-again label to appear after m_InputCooldown. Update polls input through the m_CanPress
 * flags; a key counts only once that player's label is visible, with left for player one and right
 * for others. The tutorial ends through EndTutorial after the single player presses or once no
 * multiplayer flag remains, and fading out clears the flags and removes the window.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using GarleRex;

public class TutorialPopup : DRAVATRO.BaseWindow
{
    /// <summary>
    /// Delay in seconds before try-again labels appear; until then, key presses are ignored.
    /// </summary>
    public float m_InputCooldown;
    /// <summary>
    /// Set by Setup for each player who must retry, and cleared when that player presses or when
    /// the fade-out completes.
    /// </summary>
    public bool m_CanPressSingle = false;
    public bool m_CanPressMultiPlayerOne = false;
    public bool m_CanPressMultiPlayerTwo = false;

    public TextMeshProUGUI m_SinglePlayerMessage;
    public TextMeshProUGUI m_SinglePlayerPlayer;
    public TextMeshProUGUI m_SinglePlayerTryAgain;

    public TextMeshProUGUI[] m_MultiPlayerMessages;
    public TextMeshProUGUI[] m_MultiPlayerPlayers;
    public TextMeshProUGUI[] m_MultiPlayerTryAgain;

    public GameObject m_SinglePlayer;
    public GameObject m_MultiPlayer;

    /// <summary>
    /// Player one gets the red gradient and any other id the blue one; each pair gives the top and
    /// bottom colors of a vertical gradient.
    /// </summary>
    private Color m_TopRedColor = new Color(221f / 255f, 22f / 255f, 21f / 255f, 255f / 255f);
    private Color m_BotRedColor = new Color(214f / 255f, 96f / 255f, 96f / 255f, 255f / 255f);

    private Color m_TopBlueColor = new Color(10f / 255f, 138f / 255f, 218f / 255f, 255f / 255f);
    private Color m_BotBlueColor = new Color(133f / 255f, 199f / 255f, 240f / 255f, 255f / 255f);

    private PlayerID m_ID;

    /// <summary>
    /// Rebuilt on every Setup in the order of GameplayManager.Players; the input checks read
    /// character ids from it.
    /// </summary>
    private List<Character> m_Characters = new List<Character>();

    public override void OnFadeOutComplete()
    {
        // The flags are cleared before the base handler runs, so Update makes no further input
        // checks, and then the window unregisters itself.
        m_CanPressSingle = false;
        m_CanPressMultiPlayerOne = false;
        m_CanPressMultiPlayerTwo = false;

        base.OnFadeOutComplete();

        DRAVATRO.WindowManager.Instance.RemoveWindow(DRAVATRO.WindowID.ID.TutorialPopup);
    }

    protected override void Update()
    {
        base.Update();

        // Single-player input takes precedence; multiplayer input is checked only while at least
        // one player still has to press.
        if (m_CanPressSingle)
        {
            CheckSingleInput();
        }
        else if(m_CanPressMultiPlayerOne || m_CanPressMultiPlayerTwo)
        {
            CheckMultiInput();
        }
    }

    public void Setup(int i_PlayerCount)
    {
        // Any count other than 1, including 0, uses the multiplayer layout.
        if(i_PlayerCount == 1)
        {
            SetupSinglePlayer();
        }
        else
        {
            SetupMultiplayer();
        }
    }

    private void SetupSinglePlayer()
    {
        m_SinglePlayer.SetActive(true);
        m_MultiPlayer.SetActive(false);

        m_Characters.Clear();

        // Reads only the first entry of Players, so the single layout needs at least one player.
        m_Characters.Add(GameplayManager.Instance.Players[0].Character);

        // Stays hidden until the cooldown passes, and CheckSingleInput ignores keys while it is
        // hidden.
        m_SinglePlayerTryAgain.enabled = false;

        // A stumbling character gets the too-soon message; any other character gets the too-late
        // message.
        if (m_Characters[0].IsStumbling)
        {
            m_SinglePlayerMessage.text = LocalizationManager.Instance.GetString(LocID.id_Tutorial_TooSoon);
        }
        else
        {
            m_SinglePlayerMessage.text = LocalizationManager.Instance.GetString(LocID.id_Tutorial_TooLate);
        }

        if (m_Characters[0].m_CharacterId == PlayerID.One)
        {
            // The id's integer value plus one fills the localized format, so an id of 0 reads as
            // player 1.
            m_SinglePlayerPlayer.text = string.Format(LocalizationManager.Instance.GetString(LocID.id_Tutorial_Player), (int)m_Characters[0].m_CharacterId + 1);
            m_SinglePlayerPlayer.colorGradient = new VertexGradient(m_TopRedColor, m_TopRedColor,
                                                                    m_BotRedColor, m_BotRedColor);
        }
        else
        {
            m_SinglePlayerPlayer.text = string.Format(LocalizationManager.Instance.GetString(LocID.id_Tutorial_Player), (int)m_Characters[0].m_CharacterId + 1);
            m_SinglePlayerPlayer.colorGradient = new VertexGradient(m_TopBlueColor, m_TopBlueColor,
                                                                    m_BotBlueColor, m_BotBlueColor);
        }

        m_SinglePlayerTryAgain.text = LocalizationManager.Instance.GetString(LocID.id_Tutorial_TryAgain);

        // The flag opens input at once, but CheckSingleInput still waits for
        // EnableSinglePlayerTryAgain to show the label after the cooldown.
        m_CanPressSingle = true;

        this.Invoke(EnableSinglePlayerTryAgain, m_InputCooldown);

        DRAVATRO_Audio.AudioManager.Instance.Play(DRAVATRO_Audio.AudioID_Global.ui_buttons_slide_in);
    }

    private void SetupMultiplayer()
    {
        m_SinglePlayer.SetActive(false);
        m_MultiPlayer.SetActive(true);

        m_Characters.Clear();

        // All try-again labels start hidden and each is shown by its own delayed enable call.
        m_MultiPlayerTryAgain.ForEach((text) => text.enabled = false);

        // Slot 0 of every multiplayer array belongs to player one and slot 1 to any other id,
        // whatever the player's position in Players.
        for (int i = 0; i < GameplayManager.Instance.Players.Count; ++i)
        {
            m_Characters.Add(GameplayManager.Instance.Players[i].Character);

            // Only players who failed the tutorial get a message, a delayed try-again label and a
            // retry flag; for the others, the slot's texts are hidden and the flag is cleared.
            if(m_Characters[i].IsTutoFailed)
            {
                if(m_Characters[i].m_CharacterId == PlayerID.One)
                {
                    if(m_Characters[i].IsStumbling)
                    {
                        m_MultiPlayerMessages[0].text = LocalizationManager.Instance.GetString(LocID.id_Tutorial_TooSoon);
                    }
                    else
                    {
                        m_MultiPlayerMessages[0].text = LocalizationManager.Instance.GetString(LocID.id_Tutorial_TooLate);
                    }

                    m_MultiPlayerPlayers[0].text = string.Format(LocalizationManager.Instance.GetString(LocID.id_Tutorial_Player), (int)m_Characters[i].m_CharacterId + 1);
                    m_MultiPlayerPlayers[0].colorGradient = new VertexGradient(m_TopRedColor, m_TopRedColor,
                                                                               m_BotRedColor, m_BotRedColor);
                    m_MultiPlayerTryAgain[0].text = LocalizationManager.Instance.GetString(LocID.id_Tutorial_TryAgain);

                    m_CanPressMultiPlayerOne = true;

                    this.Invoke(EnableMultiPlayerOneTryAgain, m_InputCooldown);
                }
                else
                {
                    if (m_Characters[i].IsStumbling)
                    {
                        m_MultiPlayerMessages[1].text = LocalizationManager.Instance.GetString(LocID.id_Tutorial_TooSoon);
                    }
                    else
                    {
                        m_MultiPlayerMessages[1].text = LocalizationManager.Instance.GetString(LocID.id_Tutorial_TooLate);
                    }

                    m_MultiPlayerPlayers[1].text = string.Format(LocalizationManager.Instance.GetString(LocID.id_Tutorial_Player), (int)m_Characters[i].m_CharacterId + 1);
                    m_MultiPlayerPlayers[1].colorGradient = new VertexGradient(m_TopBlueColor, m_TopBlueColor,
                                                                               m_BotBlueColor, m_BotBlueColor);
                    m_MultiPlayerTryAgain[1].text = LocalizationManager.Instance.GetString(LocID.id_Tutorial_TryAgain);

                    m_CanPressMultiPlayerTwo = true;

                    this.Invoke(EnableMultiPlayerTwoTryAgain, m_InputCooldown);
                }
            }
            else
            {
                if (m_Characters[i].m_CharacterId == PlayerID.One)
                {
                    m_MultiPlayerMessages[0].enabled = false;
                    m_MultiPlayerPlayers[0].enabled = false;
                    m_MultiPlayerTryAgain[0].enabled = false;

                    m_CanPressMultiPlayerOne = false;
                }
                else
                {
                    m_MultiPlayerMessages[1].enabled = false;
                    m_MultiPlayerPlayers[1].enabled = false;
                    m_MultiPlayerTryAgain[1].enabled = false;

                    m_CanPressMultiPlayerTwo = false;
                }
            }
        }
    }

    void EnableSinglePlayerTryAgain()
    {
        m_SinglePlayerTryAgain.enabled = true;
    }

    void EnableMultiPlayerOneTryAgain()
    {
        m_MultiPlayerTryAgain[0].enabled = true;
    }

    void EnableMultiPlayerTwoTryAgain()
    {
        m_MultiPlayerTryAgain[1].enabled = true;
    }

    private void CheckSingleInput()
    {
        if(!m_SinglePlayerTryAgain.enabled)
        {
            return;
        }

        // Player one retries with the left key and any other id with the right key.
        if (m_Characters[0].m_CharacterId == PlayerID.One)
        {
            if (DRAVATROInputManager.Instance.GetLeftKeyDown())
            {
                // The label and flag are cleared along with the call, so this check does not run
                // again next frame and EndTutorial is not repeated.
                GameplayManager.Instance.EndTutorial();

                m_SinglePlayerTryAgain.enabled = false;

                m_CanPressSingle = false;
            }
        }
        else
        {
            if (DRAVATROInputManager.Instance.GetRightKeyDown())
            {
                GameplayManager.Instance.EndTutorial();

                m_SinglePlayerTryAgain.enabled = false;

                m_CanPressSingle = false;
            }
        }
    }

    private void CheckMultiInput()
    {
        // Each slot is checked on its own; a player whose label is still hidden is skipped without
        // blocking the other player.
        for(int i = 0; i < m_Characters.Count; ++i)
        {
            if (m_Characters[i].m_CharacterId == PlayerID.One)
            {
                if(!m_MultiPlayerTryAgain[0].enabled)
                {
                    continue;
                }

                if (DRAVATROInputManager.Instance.GetLeftKeyDown())
                {
                    m_MultiPlayerMessages[0].enabled = false;
                    m_MultiPlayerPlayers[0].enabled = false;
                    m_MultiPlayerTryAgain[0].enabled = false;

                    m_CanPressMultiPlayerOne = false;
                }
            }
            else
            {
                if (!m_MultiPlayerTryAgain[1].enabled)
                {
                    continue;
                }

                if (DRAVATROInputManager.Instance.GetRightKeyDown())
                {
                    m_MultiPlayerMessages[1].enabled = false;
                    m_MultiPlayerPlayers[1].enabled = false;
                    m_MultiPlayerTryAgain[1].enabled = false;

                    m_CanPressMultiPlayerTwo = false;
                }
            }
        }

        // Update stops calling this once both flags are false, so EndTutorial runs on the frame
        // the last pending player presses.
        if(!m_CanPressMultiPlayerOne && !m_CanPressMultiPlayerTwo)
        {
            GameplayManager.Instance.EndTutorial();
        }
    }

    public void PlayIdleSound()
    {
        DRAVATRO_Audio.AudioManager.Instance.Play(DRAVATRO_Audio.AudioID_Global.ui_tutorial_idle);
    }
}
