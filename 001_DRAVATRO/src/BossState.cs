/*
 * Game state for the boss fight. Entering swaps gameplay music for boss music, starts the fight
 * and shows a transition text with character followers hidden. Each frame, every player whose
 * input reads as pressed gets a tap counted and the press passed to the boss manager. Leaving
 * stops boss music, restores followers, removes the boss fight window and unpauses gameplay.
 */
using DRAVATRO;
using DRAVATRO_Audio;
using UnityEngine;

public class BossState : GameState
{
    #region GameStateBase

    public override void OnEnter()
    {
        if (AudioManager.Instance.IsPlaying(DRAVATRO_Audio.AudioID_Global.mus_gameplay))
        {
            AudioManager.Instance.Stop(DRAVATRO_Audio.AudioID_Global.mus_gameplay);
        }

        if (!AudioManager.Instance.IsPlaying(DRAVATRO_Audio.AudioID_Global.mus_gameplay_boss))
        {
            AudioManager.Instance.Play(DRAVATRO_Audio.AudioID_Global.mus_gameplay_boss, null);
        }

        BossManager.Instance.StartFight();

        HUDWindow hudWindow = WindowManager.Instance.GetWindow<HUDWindow>();
        hudWindow.DisableCharacterFollowers();
        // Viewport (1,1)/(2·ScreenRatio): with a ratio of 1 this is (0.5,0.5), the screen centre.
        hudWindow.PlayHudFx(Camera.main.ViewportToScreenPoint(Vector2.one / (2 * ApplicationManager.ScreenRatio)), "fxText_Transition", "Beat Vulture!");
    }

    public override void OnExecute()
    {
        foreach (Player player in GameplayManager.Instance.Players)
        {
            if (player.IsInputPressed())
            {
                player.Character.m_Tap += 1;
                CheckInput(player.Character.m_CharacterId);
            }
        }
    }

    public override void OnExit()
    {
        if (AudioManager.Instance.IsPlaying(DRAVATRO_Audio.AudioID_Global.mus_gameplay_boss))
        {
            AudioManager.Instance.Stop(DRAVATRO_Audio.AudioID_Global.mus_gameplay_boss);
        }

        WindowManager.Instance.GetWindow<HUDWindow>().EnableCharacterFollowers();
        WindowManager.Instance.RemoveWindow(WindowID.ID.BossFightWindow);

        GameplayManager.Instance.Unpause();
    }
    #endregion GameStateBase

    private void CheckInput(PlayerID i_ID)
    {
        // The boss manager receives the player id as its integer enum value.
        BossManager.Instance.OnButtonPressed((int)i_ID);
    }
}
