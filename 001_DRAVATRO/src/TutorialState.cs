/*
 * Runs the tutorial before a run. Entering switches to gameplay music and removes the attract
 * window. It then sets a black solid-colour camera with the tutorial profile and fog, resets the
 * players and spawns the tutorial scene at the origin. After a 0.1 second delay, it waits for
 * every character to finish the tutorial and then moves to IntroState, whose reset restores the
 * skybox and gameplay profile.
 */
using System.Linq;
using UnityEngine;
using DRAVATRO;

public class TutorialState : GameState
{
    #region Members: Private
    private float m_LoadingTime = 0.1f;
    private float m_StartIntroTime = 1.2f;
    private bool m_TutorialStarted = false;
    #endregion

    public TutorialState() { }

    public override void OnEnter()
    {
        CameraController.Instance.PlayCamFX(LevelManager.ePlayMode.WEBSWING, false);
        CameraController.Instance.PlayCamFX(LevelManager.ePlayMode.FREEFALL, false);


        ArcadeManager.Instance.m_InAttractMode = false;

        if (DRAVATRO_Audio.AudioManager.Instance.IsPlaying(DRAVATRO_Audio.AudioID_Global.mus_menu))
        {
            DRAVATRO_Audio.AudioManager.Instance.Stop(DRAVATRO_Audio.AudioID_Global.mus_menu);
        }

        DRAVATRO_Audio.AudioManager.Instance.Play(DRAVATRO_Audio.AudioID_Global.mus_gameplay);
        DRAVATRO_Audio.AudioManager.Instance.Stop(DRAVATRO_Audio.AudioID_Global.amb_menu);

        
            WindowManager.Instance.RemoveWindow(WindowID.ID.AttractModeWindow);
        
        CameraController.Instance.Camera.clearFlags = CameraClearFlags.SolidColor;
        CameraController.Instance.Camera.backgroundColor = Color.black;

        CameraController.Instance.SetTutorialProfile();
        FogManager.Instance.SetTutorialFog();

        GameplayManager.Instance.ResetPlayers();

        LEDManager.Instance.PlayEvent(LEDManager.Instance.m_EducationalStepEvent);

        PoolManager.Instance.GetObjectForType("TutorialScene", Vector3.zero, Quaternion.identity, false, false);
    }

    public override void OnExecute()
    {
        if (!m_TutorialStarted)
        {
            if ((m_LoadingTime -= Time.deltaTime) > 0)
            {
                return;
            }

            m_TutorialStarted = true;
        }

        // The 1.2 second countdown only advances on frames where all characters are done and the
        // game is not paused, and it is not reset otherwise. With no characters, All returns true.
        // Once the countdown reaches zero, ChangeState is called on every frame where this check
        // still passes.
        if(LevelManager.Instance.Characters.All(character => character.m_TutorialDone) && !GameplayManager.Instance.IsPaused)
        {
            if ((m_StartIntroTime -= Time.deltaTime) <= 0)
            {
                GameplayManager.Instance.ChangeState(new IntroState());
            }
        }
    }

    public override void OnExit()
    {
    }
}
