/*
 * Runs live play. Each frame it moves to ResultState when every character is dead, and reads each
 * player's input when the game is not paused. Pressing L pauses and switches to IntroState.
 * Entering stamps the start time, and leaving pauses and turns off both camera effects.
 */
using DRAVATRO;
using UnityEngine;

public class PlayState : GameState
{
    public PlayState() {}

    public override void OnEnter() 
    {
        GameplayManager.Instance.m_StartPlayTime = Time.time;
    }

    public override void OnExecute()
    {
        if(Input.GetKeyDown(KeyCode.L))
        {
            GameplayManager.Instance.Pause();
            GameplayManager.Instance.ChangeState(new IntroState());
        } 

        // Runs before the pause check, so a paused game still ends. An empty character list counts
        // as all dead.
        CheckEndGame();

        if (GameplayManager.Instance.IsPaused)
        {
            return;
        }

        foreach (Player player in GameplayManager.Instance.Players)
        {
            player.GetInput();
        }
    }

    public override void OnExit()
    {
        GameplayManager.Instance.Pause();
        CameraController.Instance.PlayCamFX(LevelManager.ePlayMode.WEBSWING, false);
        CameraController.Instance.PlayCamFX(LevelManager.ePlayMode.FREEFALL, false);
    }

    private void CheckEndGame()
    {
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
            GameplayManager.Instance.ChangeState(new ResultState());
        }
    }
}
