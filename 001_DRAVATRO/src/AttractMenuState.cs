/*
 * Attract-mode state: on entry it turns off the webswing and freefall camera effects, flags the
 * arcade manager as in attract mode, stops the running ambiences and gameplay music, and starts
 * menu music unless it is already playing.
 */
using DRAVATRO;
using DRAVATRO_Audio;

public class AttractMenuState : GameState
{
	#region GameStateBase
	public override void OnEnter()
	{
		CameraController.Instance.PlayCamFX(LevelManager.ePlayMode.WEBSWING, false);
		CameraController.Instance.PlayCamFX(LevelManager.ePlayMode.FREEFALL, false);

		// OnExit is empty, so leaving this state does not clear the flag.
		ArcadeManager.Instance.m_InAttractMode = true;

		AudioManager.Instance.Stop(AudioID_Global.amb_webswing);
		AudioManager.Instance.Stop(DRAVATRO_Audio.AudioID_Global.amb_run);
		AudioManager.Instance.Stop(DRAVATRO_Audio.AudioID_Global.amb_freefall);

		if (AudioManager.Instance.IsPlaying(DRAVATRO_Audio.AudioID_Global.mus_gameplay))
		{
			AudioManager.Instance.Stop(DRAVATRO_Audio.AudioID_Global.mus_gameplay);
		}

		if (!AudioManager.Instance.IsPlaying(DRAVATRO_Audio.AudioID_Global.mus_menu))
		{
			AudioManager.Instance.Play(DRAVATRO_Audio.AudioID_Global.mus_menu, null);
		}
	}

	public override void OnExecute()
	{

    }

    public override void OnExit()
	{

    }
	#endregion GameStateBase
}
