/*
 * Shows the end-of-run result screen. Entering stamps the end time and swaps gameplay music for
 * menu music. It also stops the run, boss, freefall and webswing ambiences in favour of the menu
 * ambience, replaces the HUD with the result window and raises OnGameOver. OnExecute has no logic,
 * so the state holds until another state is chosen, and leaving only removes the result window.
 */
using UnityEngine;
using DRAVATRO;

public class ResultState : GameState
{
    public ResultState() {}

    public override void OnEnter() 
    {
        GameplayManager.Instance.m_EndPlayTime = Time.time;

        if(DRAVATRO_Audio.AudioManager.Instance.IsPlaying(DRAVATRO_Audio.AudioID_Global.mus_gameplay))
        {
            DRAVATRO_Audio.AudioManager.Instance.Stop(DRAVATRO_Audio.AudioID_Global.mus_gameplay);
        }
        // Checked first so menu music that is already playing is not restarted.
        if(!DRAVATRO_Audio.AudioManager.Instance.IsPlaying(DRAVATRO_Audio.AudioID_Global.mus_menu))
        {
            DRAVATRO_Audio.AudioManager.Instance.Play(DRAVATRO_Audio.AudioID_Global.mus_menu);
        }

        // AMBIENT
        DRAVATRO_Audio.AudioManager.Instance.Stop(DRAVATRO_Audio.AudioID_Global.amb_run);
        DRAVATRO_Audio.AudioManager.Instance.Stop(DRAVATRO_Audio.AudioID_Global.amb_boss);
        DRAVATRO_Audio.AudioManager.Instance.Stop(DRAVATRO_Audio.AudioID_Global.amb_freefall);
        DRAVATRO_Audio.AudioManager.Instance.Stop(DRAVATRO_Audio.AudioID_Global.amb_webswing);
        DRAVATRO_Audio.AudioManager.Instance.Play(DRAVATRO_Audio.AudioID_Global.amb_menu);

        WindowManager.Instance.RemoveWindow(WindowID.ID.HUDWindow);
        WindowManager.Instance.AddWindow(WindowID.ID.ResultWindow, null);

        if (GameplayManager.Instance.OnGameOver != null)
        {
            GameplayManager.Instance.OnGameOver.Invoke();
        }
    }

    public override void OnExecute()
    {
            
    }

    public override void OnExit()
    {
        WindowManager.Instance.RemoveWindow(WindowID.ID.ResultWindow);
    }
}
