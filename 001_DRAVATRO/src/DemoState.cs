/*
 * Runs the attract-mode demo run. Entering turns on god mode, resets gameplay and hides the scene
 * behind a loading window. After a one-second countdown, OnExecute swaps to gameplay music,
 * removes that window and unpauses. From then on, each player is driven by demo input every frame.
 * The demo is stopped through the attract window either when all characters are dead or once the
 * captured tile's next-tile link passes the end offset, with a second loading window fading in
 * shortly before that point. OnExit tears down the HUD, camera effects and loading window and
 * raises OnGameOver.
 */
using UnityEngine;
using DRAVATRO;

public class DemoState : GameState
{
    private const float LoadingTime = 1f;

    /// <summary>
    /// Distance before tile end when the fade out starts
    /// </summary>
    private readonly Vector3 FadeOutPositionOffset = new Vector3 { z = -5f };

    /// <summary>
    /// Position when the demo ends.
    /// </summary>
    private readonly Vector3 EndDemoPositionOffset = new Vector3 { z = 5f };

    private AttractModeWindow m_AttractWindow = null;
    private float m_LoadingTime = 0;
    private bool m_AnimStarted = false;
    private LevelTile m_DemoTile;
    private bool m_FadeOutStarted;
    private LoadingWindow m_LoadingWindow;

    public DemoState() {}

    public override void OnEnter() 
    {
        ArcadeManager.Instance.m_InAttractMode = true;
        CameraController.Instance.CamAnimator.SetTrigger("None");
        GameplayManager.Instance.m_GodMode = true;

        m_AttractWindow = WindowManager.Instance.GetWindow(WindowID.ID.AttractModeWindow) as AttractModeWindow;

        WindowManager.Instance.AddWindow(WindowID.ID.LoadingWindow, null);
        WindowManager.Instance.GetWindow<LoadingWindow>().EnableBG();

        GameplayManager.Instance.Reset(true);

        if (GameplayManager.Instance.OnGameStart != null)
        {
            GameplayManager.Instance.OnGameStart.Invoke();
        }

        // The tile is captured once here, so the fade and end checks below measure against this
        // one tile rather than whichever tile is current later.
        m_DemoTile = LevelManager.Instance.CurrentTile;

        HUDWindow w_HUDWindow = WindowManager.Instance.GetWindow<HUDWindow>();
        if (w_HUDWindow != null)
        {
            w_HUDWindow.ResetCharacterFollowers(LevelManager.Instance.Characters);
        }

        m_LoadingTime = LoadingTime;
    }

    public override void OnExecute()
    {
        // Runs once. After the countdown reaches zero or below, the value stays there and later
        // frames go straight to demo input. Unscaled time is used, so the countdown advances even
        // while Time.timeScale is zero.
        if (m_LoadingTime > 0)
        {
            // After its elapsed time, remove the black background
            if ((m_LoadingTime -= Time.unscaledDeltaTime) > 0)
            {
                return;
            }

            if (DRAVATRO_Audio.AudioManager.Instance.IsPlaying(DRAVATRO_Audio.AudioID_Global.mus_menu))
            {
                DRAVATRO_Audio.AudioManager.Instance.Stop(DRAVATRO_Audio.AudioID_Global.mus_menu);
            }

            if (!DRAVATRO_Audio.AudioManager.Instance.IsPlaying(DRAVATRO_Audio.AudioID_Global.mus_gameplay))
            {
               DRAVATRO_Audio.AudioManager.Instance.Play(DRAVATRO_Audio.AudioID_Global.mus_gameplay);
            }
            
            WindowManager.Instance.RemoveWindow(WindowID.ID.LoadingWindow);
            LoadingWindow.m_IsActive = false;

            GameplayManager.Instance.Unpause();
        }

        foreach (Player player in GameplayManager.Instance.Players)
        {
            player.GetDemoInput();
        }

        // This can call StopDemoGame in the same frame as the end-position check below, since both
        // paths end the demo through the attract window.
        CheckEndGame();

        if (!m_FadeOutStarted)
        {
            // A dot product with Vector3.forward is just the z of the link plus the offset. With
            // the link at z = 6, 6 - 5 = 1 > 0 and the demo keeps running; at z = 4 the fade
            // starts.
            if(Vector3.Dot(Vector3.forward, m_DemoTile.m_NextTileLink.position + FadeOutPositionOffset) > 0)
            {
                return;
            }
            
            m_FadeOutStarted = true;

            WindowManager.Instance.AddWindow(WindowID.ID.LoadingWindow, null);
            m_LoadingWindow = WindowManager.Instance.GetWindow<LoadingWindow>();
            m_LoadingWindow.FadeIn();
        }
        else
        {
            // Ends once linkZ + 5 <= 0, that is when the link reaches z = -5, ten units after the
            // fade threshold at z = 5.
            if(Vector3.Dot(Vector3.forward, m_DemoTile.m_NextTileLink.position + EndDemoPositionOffset) <= 0)
            {
                m_AttractWindow.StopDemoGame();
            }
        }
    }

    public override void OnExit()
    {   
        LevelGenerator.Instance.Reset();

        // A loading window exists here only if OnExit runs during the opening countdown or after
        // the fade began, so it is removed conditionally.
        if(WindowManager.Instance.GetWindow<LoadingWindow>() != null)
        {
            WindowManager.Instance.RemoveWindow(WindowID.ID.LoadingWindow);
            LoadingWindow.m_IsActive = false;
        }

        GameplayManager.Instance.m_GodMode = false;

        WindowManager.Instance.RemoveWindow(WindowID.ID.HUDWindow);
        CameraController.Instance.PlayCamFX(LevelManager.ePlayMode.WEBSWING, false);
        CameraController.Instance.PlayCamFX(LevelManager.ePlayMode.FREEFALL, false);

        if (GameplayManager.Instance.OnGameOver != null)
        {
            GameplayManager.Instance.OnGameOver.Invoke();
        }
    }

    private void CheckEndGame()
    {
        // With no characters the comparison below is 0 == 0, so an empty list stops the demo at
        // once.
        int w_DeadCount = 0;

        for (int i = 0; i < LevelManager.Instance.Characters.Count; ++i)
        {
            if (LevelManager.Instance.Characters[i].IsDead)
            {
                w_DeadCount++;
            }
        }

        if(w_DeadCount == LevelManager.Instance.Characters.Count)
        {
            m_AttractWindow.StopDemoGame();
        }
    }
}
