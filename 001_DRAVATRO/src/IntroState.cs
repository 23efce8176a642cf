/*
 * Plays the transition into a run. Entering fades in a loading window, starts the run ambience and
 * sets a three-second timer. OnExecute resets gameplay once about one second remains, then counts
 * that second down before pulling the intro cutscene from the pool and removing the attract and
 * loading windows. OnExit raises OnGameStart and unpauses gameplay.
 */
using UnityEngine;
using DRAVATRO;

public class IntroState : GameState
{
    private const float LoadingTime = 3f;

    #region Memebers: Private    
    private IntroCutscene m_AnimHolder;
    private float m_LoadingTime = 0f;
    private bool m_AnimStarted = false;
    #endregion 

    /// <summary>
    /// Static, so the flag is shared by every IntroState instance. OnEnter sets it, and the first
    /// OnExecute frame with at most one second left clears it.
    /// </summary>
    public static bool m_LevelMustReset = false;

    public IntroState() {}

    public override void OnEnter() 
    {
        CameraController.Instance.PlayCamFX(LevelManager.ePlayMode.WEBSWING, false);
        CameraController.Instance.PlayCamFX(LevelManager.ePlayMode.FREEFALL, false);

        LEDManager.Instance.PlayEvent(LEDManager.Instance.m_GameEvent);

        ArcadeManager.Instance.m_InAttractMode = false;

        DRAVATRO_Audio.AudioManager.Instance.Play(DRAVATRO_Audio.AudioID_Global.amb_run);

        WindowManager.Instance.AddWindow(WindowID.ID.LoadingWindow, null);
        
        ((LoadingWindow)WindowManager.Instance.GetWindow(WindowID.ID.LoadingWindow)).FadeIn();

        LevelManager.Instance.m_CurrentObstaclesPress = 0;
        
        m_LevelMustReset = true;
        m_LoadingTime = LoadingTime;
        m_AnimStarted = false;
    }

    public override void OnExecute()
    {
        // Scaled Time.deltaTime is used here, so both countdowns follow Time.timeScale.
        if(m_LevelMustReset)
        {
            // Gives the fade about 2 of the 3 seconds. Each frame returns early until then, so the
            // reset runs in its own frame, and the remaining second is counted down before the
            // cutscene starts.
            if((m_LoadingTime -= Time.deltaTime) <= 1)
            {
                m_LevelMustReset = false;
                CameraController.Instance.Camera.clearFlags = CameraClearFlags.Skybox;
                CameraController.Instance.SetGameplayProfile();
                GameplayManager.Instance.Reset(false);
            }
            return;
        }

        // Once the cutscene has started, OnExecute does nothing more; this state has no exit
        // condition of its own.
        if (!m_AnimStarted)
        {
            // The countdown goes on from at most 1 after the reset frame.
            if((m_LoadingTime -= Time.deltaTime) <= 0)
            {
                StartIntroAnim();
                m_AnimStarted = true;
               
                WindowManager.Instance.RemoveWindow(WindowID.ID.AttractModeWindow);
                
                WindowManager.Instance.RemoveWindow(WindowID.ID.LoadingWindow);
                LoadingWindow.m_IsActive = false;
            }
        }
    }

    public override void OnExit()
    {   
        if (GameplayManager.Instance.OnGameStart != null)
        {
            GameplayManager.Instance.OnGameStart.Invoke();
        }

        GameplayManager.Instance.Unpause();
    }

    private void StartIntroAnim()
    {
        m_AnimHolder = PoolManager.Instance.GetObjectForType("IntroCutsceneHolder", false).GetComponent<IntroCutscene>();
        m_AnimHolder.StartAnim();
    }
}
