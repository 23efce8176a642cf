/*
 * Runs the gameplay HUD: per-player score text, follower widgets that track characters, accuracy
 * pop-ups, spider-sense effects, a level progress bar and the tutorial video icons. Start
 * subscribes to the operator popup close, the static score event, game-state changes and the
 * pausable update dispatcher, and OnDestroy undoes each subscription. The per-player arrays are
 * indexed by (int)PlayerID, so their inspector order must follow the player IDs. A follower is
 * reset whenever its character is dead or dying, and all followers are cleared on the result and
 * attract-menu states. Spider-sense activation stores a reference distance per player, and later
 * size updates scale against it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;

using DRAVATRO;
using GarleRex;
using DRAVATRO_Audio;
using TMPro;

public class HUDWindow : BaseWindow {

    public TextMeshProUGUI[] m_PlayerScores;
    public Animator[] m_PlayerScoreAnimators;

    public Image m_SpiderSenseOneImage;
    public Image m_SpiderSenseTwoImage;

    public Animator m_SpiderSenseOne;
    public Animator m_SpiderSenseTwo;

    public TargetFollower[] m_PlayerFollowers;

    public RectTransform m_LeftAccuracy;
    public RectTransform m_RightAccuracy;
    public RectTransform m_CenterAccuracy;
    
    public Image m_BG;
    public Image m_VideoImage;

    public Sprite m_PauseImage;
    public Sprite m_RewindImage;
    public Sprite m_PlayImage;

    /// <summary>
    /// The same rectangle clamps HUD effect positions in PlayHudFx and is copied to each follower
    /// as its constraint.
    /// </summary>
    public Rect m_Constraints;

    #region ProgressBar

    [Space]
    public Animator m_ProgressBarAnimator;
    public RectTransform m_ProgressBarHandle;
    /// <summary>
    /// Horizontal bounds of the progress handle, interpolated by level progress in OnUpdate.
    /// </summary>
    public float m_ProgressMinimum;
    public float m_ProgressMaximum;

    /// <summary>
    /// Records only the last Up or Down trigger that was sent, not the animator's actual state.
    /// </summary>
    private bool m_ProgressBarIsUp = false;
    public bool ProgressBarIsUp { get { return m_ProgressBarIsUp; } }

    #endregion

    #region SpiderSenseFxType
    /// <summary>
    /// Vertical pixel offsets indexed by (int)CurrentTile.m_PlayMode in UpdateSpiderSensePosition,
    /// so the entry order must match that enum.
    /// </summary>
    private static readonly float[] m_SpiderSenseOffset = 
    {
        10f, //Normal
        -10f, //Dance
        -5f, //BossInput
        0f //Rebound
    };

    /// <summary>
    /// Per-player reference distance set on activation; 0 when the caller passes the -1 default.
    /// </summary>
    private float[] m_Distance = new float[2];

    public RectTransform[] m_FxSpiderSense;
    /// <summary>
    /// Indexed by play mode rather than by player, and every spider-sense effect takes the same
    /// position.
    /// </summary>
    public Vector3[] m_FXSpiderSensePositions;
    #endregion

    #region Delegate Callback's

    /// <summary>
    /// Each unregister from a manager is guarded by Exists so teardown order at scene unload does
    /// not recreate or touch a destroyed singleton; the score event is static and outlives them.
    /// </summary>
    void OnDestroy()
    {
        if ( Singleton<UpdateManager>.Exists() )
        {
            Singleton<UpdateManager>.Instance.UnregisterListener( OnUpdate, UpdateManager.DispatcherId.GameplayPausable );
        }

        if( Singleton<OperatorMenu>.Exists() )
        {
            Singleton<OperatorMenu>.Instance.UnregisterOperatorPopupClose(OnOperatorClosed);
        }

        ScoreManager.OnScoreChanged -= UpdateScore;

        if (Singleton<GameplayManager>.Exists())
        {
            GameplayManager.Instance.GameStateChanged -= OnGameStateChanged;
        }
    }

    #endregion

    // Use this for initialization
    void Start ()
    {
        HideLoading();
        m_BG.enabled = false;

        OperatorMenu.Instance.RegisterOperatorPopupClose(OnOperatorClosed);
        ScoreManager.OnScoreChanged += UpdateScore;

        GameplayManager.Instance.GameStateChanged += OnGameStateChanged;

        // Pulls the current scores right away so the text is correct before any change event
        // fires.
        UpdateScore();
        Singleton<UpdateManager>.Instance.RegisterListener( OnUpdate, UpdateManager.DispatcherId.GameplayPausable );
        Singleton<OperatorMenu>.Instance.ChangeAudioVolume();
	}

    private void OnUpdate()
    {
        // Mathf.Lerp clamps progress to 0..1, so the handle stays at an end when progress is out
        // of range. For example, bounds -300 and 300 with progress 0.25 put it at -150.
        var p = m_ProgressBarHandle.anchoredPosition;
        p.x = Mathf.Lerp(m_ProgressMinimum, m_ProgressMaximum, LevelManager.Instance.Progress);
        m_ProgressBarHandle.anchoredPosition = p;
    }
	
    protected override void WindowClosed()
    {
    }

    void HideLoading()
    {
    }

    public void SetSpiderSenseOffsetMode( LevelManager.ePlayMode i_PlayMode )
    {
        for (int i = 0; i < m_FxSpiderSense.Length; i++)
        {
            m_FxSpiderSense[i].localPosition = m_FXSpiderSensePositions[(int)i_PlayMode];
        }
    }

    public void AnimOUT()
    {
        GetComponent<Animator>().SetTrigger("WindowOUT");
    }

    public void OnOperatorClosed()
    {
    }

    /// <summary>
    /// The method group resolves to the private per-character overload below.
    /// </summary>
    public void UpdateScore()
    {
        // Update score for both characters
        LevelManager.Instance.Characters.ForEach(UpdateScore);
    }
    
    /// <summary>
    /// Only acts when the character is dead or dying; a living character's follower is left as it
    /// is.
    /// </summary>
    public void RemoveScoreOverlay(Character i_Character)
    {
        if (i_Character.IsDeadOrDying)
        {
            ResetCharacterFollower(GetFollower(i_Character));
        }
    }
    
    private void UpdateScore(Character i_Character)
    {
        if (i_Character.IsDeadOrDying)
        {
            ResetCharacterFollower(GetFollower(i_Character));
            return;
        }

        PlayerID id = i_Character.m_CharacterId;
        // Compares the displayed text, so the "Add" animation fires only when the visible score
        // actually changes, not on every score event.
        String strScore = ScoreManager.Instance.GetPlayerScoreInfos(id).DisplayedScaledScore.ToString();
        TextMeshProUGUI score = m_PlayerScores[(int)id];
        
        if (strScore == score.text)
        {
            return;
        }
        
        score.text = strScore;
        m_PlayerScoreAnimators[(int)id].SetTrigger("Add");
    }

    /// <summary>
    /// The argument is ignored, and every follower is reset.
    /// </summary>
    public void ResetCharacterFollowers(List<Character> i_Characters)
    {
        m_PlayerFollowers.ForEach(ResetCharacterFollower);
    }

    public void SetCharacterFollowers(List<Character> i_Characters)
    {
        // Resetting everything first keeps followers hidden for characters that are absent from
        // the list or dead.
        m_PlayerFollowers.ForEach(ResetCharacterFollower);
        i_Characters.ForEach(SetCharacterFollower);
    }

    private void ResetCharacterFollower(TargetFollower i_Follower)
    {
        if (i_Follower == null)
        {
            return;
        }
        
        // The target is cleared before deactivation, so a hidden follower keeps no reference to a
        // character.
        i_Follower.m_Target = null;
        i_Follower.gameObject.SetActive(false);
    }

    private void SetCharacterFollower(Character i_Character)
    {
        if (i_Character.IsDeadOrDying)
        {
            return;
        }
        
        TargetFollower follower = GetFollower(i_Character);
        follower.m_Target = i_Character.m_HoverStatsTarget;
        follower.m_Constraints = m_Constraints;
        follower.m_ApplyConstraints = true;
        // Hover stats are refreshed before the follower becomes visible.
        i_Character.RefreshHoverStats(true);
        follower.gameObject.SetActive(true);
    }

    private void OnGameStateChanged(GameState i_GameState)
    {
        if (i_GameState is ResultState || i_GameState is AttractMenuState)
            m_PlayerFollowers.ForEach(ResetCharacterFollower);
    }

    public void SnapToCharacter(Character i_Character)
    {
        if (!i_Character.IsDeadOrDying)
        {
            GetFollower(i_Character).SnapToTarget();
        }
    }

    /// <summary>
    /// There is no dead-or-dying check here, unlike SnapToCharacter. The lerp speed is only written
    /// when lerping is enabled, so otherwise the previous value stays.
    /// </summary>
    public void SetEaseForCharacter(Character i_Character, float i_MinimumDistance = 10f, bool i_EnableLerp = true, float i_LerpSpeed = 10f)
    {
        TargetFollower follower = GetFollower(i_Character);
        follower.m_MinimumDistance = i_MinimumDistance;
        follower.m_LerpEnabled = i_EnableLerp;

        if (i_EnableLerp)
        {
            follower.m_LerpSpeed = i_LerpSpeed;
        }
    }

    private TargetFollower GetFollower(Character i_Character)
    {
        return m_PlayerFollowers[(int)i_Character.m_CharacterId];
    }
    
    public void EnableCharacterFollowers()
    {
        m_PlayerFollowers.ForEach(follower => follower.gameObject.SetActive(true));
    }
    
    public void DisableCharacterFollowers()
    {
        m_PlayerFollowers.ForEach(follower => follower.gameObject.SetActive(false));
        // Also hides the progress bar object, which EnableCharacterFollowers does not bring back.
        m_ProgressBarAnimator.gameObject.SetActive(false);
    }

    public GameObject ShowAccuracyFx(PlayerID i_TargetCharacter, string i_Accuracy)
    {
        // Any other value, such as "Perfect" or null, falls back to "Good" and so to fxPress_Good.
        if (i_Accuracy != "Awesome" && i_Accuracy != "Bravo")
        {
            i_Accuracy = "Good";
        }

        return ShowAccuracy(i_TargetCharacter, "fxPress_" + i_Accuracy);
    }

    public GameObject ShowBossAccuracyFx(PlayerID i_TargetCharacter, bool i_TooSoon)
    {
        return ShowAccuracy(i_TargetCharacter, "fxPress_Too" + (i_TooSoon ? "Soon" : "Late"));
    }

    private GameObject ShowAccuracy(PlayerID i_TargetCharacter, string i_FxName)
    {
        GameObject goAccuracy = PoolManager.Instance.GetObjectForType(i_FxName, false, false);
        RectTransform rtAccuracy = goAccuracy.GetRectTransform();

        // Parented to the chosen anchor and zeroed, so the pop-up sits exactly on it.
        rtAccuracy.SetParent(GetAccuracyHUDTarget(i_TargetCharacter), false);
        rtAccuracy.anchoredPosition = Vector2.zero;

        goAccuracy.GetComponent<Animator>().SetTrigger("Activate");

        return goAccuracy;
    }

    private RectTransform GetAccuracyHUDTarget(PlayerID i_TargetCharacter)
    {
        // With exactly one player alive, the pop-up goes to the centre whatever the ID; otherwise
        // player one uses the left anchor and any other ID the right.
        if (GameplayManager.Instance.AlivePlayerAmount() == 1)
        {
            return m_CenterAccuracy;
        }

        return (i_TargetCharacter == PlayerID.One ? m_LeftAccuracy : m_RightAccuracy);
    }

    public void PlaySpiderSenseFX(PlayerID i_ID, String i_Trigger, float i_Distance = -1)
    {
        SpiderSenseActivation(i_ID, i_Trigger, i_Distance);
    }

    public GameObject PlayHudFx(Vector2 i_ScreenPosition, string i_FxName, string i_MultitextText = null)
    {
        // The position is limited by m_Constraints before the effect is placed.
        i_ScreenPosition = i_ScreenPosition.Clamp(m_Constraints);

        GameObject go = PoolManager.Instance.GetObjectForType(i_FxName, false, false);
        RectTransform rt = go.GetRectTransform();

        rt.SetParent(transform, false);
        // Anchoring to the parent's lower-left corner makes anchoredPosition measure from that
        // corner, like screen coordinates.
        rt.anchorMin = rt.anchorMax = Vector2.zero;
        rt.anchoredPosition = i_ScreenPosition;

        Animator animator = go.GetComponent<Animator>();
        animator.SetTrigger("Activate");

        // Text is only written for a non-empty string, so a pooled effect keeps its earlier text
        // otherwise.
        if (!StringExtensions.IsNullOrEmpty(i_MultitextText))
        {
            go.GetComponent<Multitext>().Text = i_MultitextText;
        }

        return go;
    }

    private void SpiderSenseActivation(PlayerID i_ID, string i_Trigger, float i_Distance)
    {
        Animator animator = (i_ID == PlayerID.One ? m_SpiderSenseOne : m_SpiderSenseTwo);
        Image ssImage = (i_ID == PlayerID.One ? m_SpiderSenseOneImage : m_SpiderSenseTwoImage);
        // The stored distance is the baseline for UpdateSpiderSenseSize; the -1 default stores 0.
        m_Distance[(int)i_ID] = i_Distance == -1 ? 0 : i_Distance;
        animator.SetTrigger(i_Trigger);
        UpdateSpiderSensePosition(i_ID, LevelManager.Instance.GetCharacterByID(i_ID).m_SpiderSenseTarget);
    }

    public void UpdateSpiderSenseSize(PlayerID i_ID, float i_Distance)
    {
        // Scale is the current-to-reference distance ratio, clamped to 0..1 by Lerp. For example,
        // a reference of 20 and a current distance of 5 give a scale of 0.25.
        float f = Mathf.Lerp(0, 1, i_Distance / m_Distance[(int)i_ID]);
        if(i_ID == PlayerID.One)
        {
            m_SpiderSenseOneImage.transform.localScale = new Vector3(f, f, 1);
        }
        else
        {
            m_SpiderSenseTwoImage.transform.localScale = new Vector3(f, f, 1);
        }
    }

    public void UpdateSpiderSensePosition(PlayerID i_ID, Transform i_Target)
    {
        // Subtracting half the screen makes the position relative to the screen centre, and the
        // play-mode offset is then added. For example, on a 1920x1080 screen, point (1200,700)
        // becomes (240,160), and Normal's +10 gives (240,170).
        m_FxSpiderSense[(int)i_ID].anchoredPosition = (Vector2)Camera.main.WorldToScreenPoint(i_Target.position)
                                                    - new Vector2(Screen.width / 2, Screen.height / 2) + Vector2.up * m_SpiderSenseOffset[(int)LevelManager.Instance.CurrentTile.m_PlayMode];
    }

    public void ActivateProgressBar()
    {
        // The flag is set along with the trigger, so ProgressBarIsUp changes immediately.
        m_ProgressBarIsUp = true;
        m_ProgressBarAnimator.SetTrigger("Up");
    }

    public void DeactivateProgressBar()
    {
        m_ProgressBarIsUp = false;
        m_ProgressBarAnimator.SetTrigger("Down");
    }

    public void SetupTutoImage(int i_State)
    {
        // The beep plays on every call, including for unhandled states.
        AudioManager.Instance.Play(AudioID_Global.ui_play_beep);

        switch (i_State)
        {
            // State 0 shows the background with the pause icon and plays IN. State 1 hides the
            // background and shows rewind. State 2 shows play and plays OUT after a delay.
            case 0:
                m_BG.enabled = true;
                m_VideoImage.sprite = m_PauseImage;
                m_VideoImage.GetComponent<Animator>().SetTrigger("IN");
                break;

            case 1:
                m_BG.enabled = false;
                m_VideoImage.sprite = m_RewindImage;
                break;

            case 2:
                m_VideoImage.sprite = m_PlayImage;
                StartCoroutine(PlayOutTutoAnim());
                break;

            default:
                break;
        }
    }

    IEnumerator PlayOutTutoAnim()
    {
        // WaitForSeconds runs on scaled time, so a changed time scale stretches or shortens this
        // delay.
        yield return new WaitForSeconds(0.5f);
        m_VideoImage.GetComponent<Animator>().SetTrigger("OUT");
    }
}
