// The run: the tutorial and its retry, the intro, taps on the ghosts, death, the level generator, corners and the demo.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace DRAVATRO.Tests
{
    /// <summary>
    /// Each test boots the game and drives it with key presses and frames of 1/60 s. It then checks
    /// game states, animator states, the HUD's accuracy effects and the text on screen in m_Screen.
    /// </summary>
    public class RunTests : GameScene
    {
        const float FRAME = 1f / 60f;
        const string PROMPT = "tap now";

        static Character Hero => LevelManager.Instance.Characters[0];
        static GameState State => GameplayManager.Instance.CurrentState;
        static float Score => ScoreManager.Instance.GetPlayerScoreInfos(PlayerID.One).DisplayedScaledScore;

        /// <summary>
        /// Steps frames until i_Done holds or i_Seconds of game time pass; the default 30 s is 1800
        /// frames. The assertion afterwards makes a timeout fail the test with "timed out".
        /// </summary>
        static void RunUntil(System.Func<bool> i_Done, float i_Seconds = 30f)
        {
            for (float l_Time = 0f; !i_Done() && l_Time < i_Seconds; l_Time += FRAME)
            {
                UnityHost.RunFrame(FRAME);
            }
            Assert.True(i_Done(), "timed out");
        }

        /// <summary>
        /// Two frames (1/30 s) follow each press before the test looks at the outcome. W is the key
        /// every tap in these tests uses.
        /// </summary>
        static void Press(KeyCode i_Key = KeyCode.W)
        {
            UnityHost.PressKey(i_Key);
            Run(2 * FRAME);
        }

        /// <summary>
        /// Split gives one more piece than there are matches, so one prompt on screen gives two
        /// pieces and a count of 1.
        /// </summary>
        int Prompts => m_Screen.ToString().Split(PROMPT).Length - 1;

        /// <summary>
        /// As in the start: credits for player one, the select key ends the countdown, the tutorial begins.
        /// </summary>
        void StartGame(float i_Difficulty = 0.5f)
        {
            Boot();
            // A fixed seed makes UnityEngine.Random repeat its sequence from run to run. The
            // difficulty is set before the coins go in.
            Random.InitState(7);
            DifficultyManager.Instance.CurrentDifficulty = i_Difficulty;
            for (int i = 0; i < 4; i++)
            {
                Press(KeyCode.C);
            }
            Press(KeyCode.Keypad2);
            RunUntil(() => State is TutorialState);
        }

        void PlayGame()
        {
            StartGame();
            // The first prompt is the tutorial's window. Tapping in it passes the tutorial, and
            // play follows the intro.
            RunUntil(() => Prompts == 1);
            Press();
            RunUntil(() => State is PlayState);
        }

        /// <summary>
        /// Runs until the hero's next ghost is ready and centred on it (a perfect tap), or only ready.
        /// </summary>
        static Ghost RunToGhost(bool i_Centred = true)
        {
            // The condition re-reads the hero's next obstacle on every frame, and skips ghosts
            // that trigger automatically.
            Ghost l_Ghost = null;
            RunUntil(() =>
            {
                l_Ghost = Hero.NextObstacle?.GetGhostById(PlayerID.One);
                // Centred means the ghost's z lies within 0.2 units of the centre of the hero's
                // collider. For example, 10.15 against 10.0 passes and 10.25 does not.
                return l_Ghost != null && l_Ghost.IsReady && !l_Ghost.IsAutomaticTrigger
                    && (!i_Centred || Mathf.Abs(l_Ghost.transform.position.z - Hero.GetComponent<Collider>().bounds.center.z) < 0.2f);
            });
            return l_Ghost;
        }

        /// <summary>
        /// Reads the first Animator under the character. In these tests layer 0 holds Punch, Jump,
        /// Death and TutorialRewind, and layer 1 holds Tumble.
        /// </summary>
        static bool InState(Character i_Character, int i_Layer, string i_State) =>
            i_Character.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(i_Layer).IsName(i_State);

        [Fact]
        public void Tutorial_APressInTheWindow_PassesItAndTheIntroThenPlayFollow()
        {
            StartGame();
            RunUntil(() => Prompts == 1);
            Press();
            // A tap in the tutorial window spawns fxPress_Bravo under the HUD's centre-accuracy
            // transform.
            Assert.NotNull(WindowManager.Instance.GetWindow<HUDWindow>().m_CenterAccuracy.Cast<Transform>().FirstOrDefault(t => t.name == "fxPress_Bravo"));

            RunUntil(() => State is IntroState, 5f);
            Assert.Null(WindowManager.Instance.GetWindow(WindowID.ID.TutorialPopup));
            Run(1.5f);
            Assert.True(IntroState.m_LevelMustReset, "the fade lasts two seconds before the level resets");
            RunUntil(() => State is PlayState, 10f);
            Assert.False(GameplayManager.Instance.IsPaused);
            Assert.Empty(UnityHost.LoggedExceptions);
        }

        [Fact]
        public void Tutorial_NoPress_ShowsTooLate_TheRetryLineShowsWhenAPressIsTaken_TheAnswerRewindsAndTheRetryLeadsToTheIntro()
        {
            const string TRY_AGAIN = "[Windows/TutorialPopup/SinglePlayer/TryAgain] PRESS TO TRY AGAIN";
            StartGame();
            // With no tap, the tutorial popup opens within 10 s, pausing the game and showing TOO
            // LATE!.
            RunUntil(() => WindowManager.Instance.GetWindow(WindowID.ID.TutorialPopup) != null, 10f);
            Assert.True(GameplayManager.Instance.IsPaused);
            Assert.Contains("[Windows/TutorialPopup/SinglePlayer/Message] TOO LATE!", m_Screen.ToString());
            Press();  // during the popup's input cooldown: ignored, and no retry line yet
            Assert.NotNull(WindowManager.Instance.GetWindow(WindowID.ID.TutorialPopup));
            Assert.DoesNotContain(TRY_AGAIN, m_Screen.ToString());

            // The retry line appears within 1.5 s. The next tap closes the popup, starts
            // TutorialRewind and scrolls the level backwards (negative speed).
            RunUntil(() => m_Screen.ToString().Contains(TRY_AGAIN), 1.5f);
            Press();
            Assert.Null(WindowManager.Instance.GetWindow(WindowID.ID.TutorialPopup));
            Assert.True(InState(Hero, 0, "TutorialRewind"));
            Assert.True(LevelManager.Instance.ScrollSpeed < 0f);

            RunUntil(() => Prompts == 2, 10f);  // the rewind's end plays the tutorial again
            // After the rewind the level scrolls forward again, unpaused, with a second prompt.
            // Tapping that prompt leads to the intro.
            Assert.True(LevelManager.Instance.ScrollSpeed > 0f);
            Assert.False(GameplayManager.Instance.IsPaused);
            Press();
            RunUntil(() => State is IntroState, 5f);
            Assert.Empty(UnityHost.LoggedExceptions);
        }

        [Fact]
        public void Tutorial_APressBeforeTheWindow_StumblesAndShowsTooSoon()
        {
            StartGame();
            // A tap 0.5 s in comes before the window: the hero stumbles with Tumble on layer 1,
            // and the popup later says TOO SOON!.
            Run(0.5f);
            Press();
            Assert.True(Hero.IsStumbling);
            Assert.True(InState(Hero, 1, "Tumble"));

            RunUntil(() => WindowManager.Instance.GetWindow(WindowID.ID.TutorialPopup) != null, 10f);
            Assert.Contains("[Windows/TutorialPopup/SinglePlayer/Message] TOO SOON!", m_Screen.ToString());
        }

        [Fact]
        public void Play_ATapInsideAGhostWindow_RunsItsActionScoresAndShowsItsAccuracy()
        {
            PlayGame();
            Ghost l_Ghost = RunToGhost();
            Obstacle l_Obstacle = l_Ghost.Obstacle;
            CharacterActions.eCharacterActionType l_Action = l_Obstacle.m_CharacterActions[0];

            // After a centred tap on a ready ghost, the hero moves on to another obstacle and the
            // ghost is removed. The perfect score of 5 shows in the HUD with fxPress_Awesome.
            Press();

            Assert.NotEqual(l_Obstacle, Hero.NextObstacle);
            Assert.Null(l_Obstacle.GetGhostById(PlayerID.One));
            Assert.Equal(5f, Score);  // perfect
            Assert.Contains("[Windows/HUDWindow/Scores/Score_P1] 5", m_Screen.ToString());
            Assert.NotNull(WindowManager.Instance.GetWindow<HUDWindow>().m_CenterAccuracy.Cast<Transform>().FirstOrDefault(t => t.name == "fxPress_Awesome"));
            // The animation follows the obstacle's first action: Punch for PUNCH, and Jump for any
            // other action.
            Assert.True(InState(Hero, 0, l_Action == CharacterActions.eCharacterActionType.PUNCH ? "Punch" : "Jump"), l_Action.ToString());
            Assert.False(Hero.IsDeadOrDying);
        }

        [Fact]
        public void Play_ATapOutsideAnyGhostWindow_Stumbles()
        {
            PlayGame();
            Run(0.2f);
            // Checks the precondition that no ghost is ready 0.2 s into play. A missing ghost
            // counts as not ready, since null?.IsReady == true is false.
            Assert.False(Hero.NextObstacle.GetGhostById(PlayerID.One)?.IsReady == true);

            Press();

            // A tap outside any window makes the hero stumble and lose control, and scores
            // nothing.
            Assert.True(Hero.IsStumbling);
            Assert.False(Hero.IsControllable);
            Assert.True(InState(Hero, 1, "Tumble"));
            Assert.Equal(0f, Score);
        }

        [Fact]
        public void Play_AMissedEnemyAttacks_TheHeroDies_AndWhenAllAreDeadTheGameGoesToResults()
        {
            PlayGame();
            Obstacle l_Enemy;
            // Taps through obstacles that have no enemy. The loop stops at the first ghost whose
            // obstacle has one, and that ghost is left untapped.
            while ((l_Enemy = RunToGhost().Obstacle).Enemy == null)
            {
                Press();  // past the obstacles without an enemy
            }

            RunUntil(() => Hero.IsDeadOrDying, 2f);  // no tap: the ghost passes
            Assert.True(Hero.IsDeadOrDying);
            Assert.Equal(Character.DeathType.Enemy, Hero.PlayerDeathType);
            // Two more frames bring the enemy's Attack and the hero's Death states. The hero is
            // dying, not yet dead.
            Run(2 * FRAME);
            Assert.True(l_Enemy.Enemy.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Attack"));
            Assert.True(InState(Hero, 0, "Death"));
            Assert.False(Hero.IsDead);

            // Death completes within 3 s, and the results follow within 1 s more.
            RunUntil(() => Hero.IsDead, 3f);
            RunUntil(() => State is ResultState, 1f);
            Assert.NotNull(WindowManager.Instance.GetWindow(WindowID.ID.ResultWindow));

            // The HUD is gone with the results, and with it its handlers of the game's events.
            Run(1f);
            Assert.Null(WindowManager.Instance.GetWindow(WindowID.ID.HUDWindow));
            Assert.DoesNotContain(Handlers(typeof(GameplayManager), "GameStateChanged", GameplayManager.Instance), h => h.Target is HUDWindow);
            UnityHost.Reset();  // a scene unloaded during a game, the score manager first: the score event outlives it
            Boot();
            GameplayManager.Instance.ResetPlayers();
            Run(0.1f);
            // The ScoreManager is destroyed before the rest of the scene is reset. OnScoreChanged
            // is static, so it is read with a null owner, and no HUDWindow handler may remain on
            // it.
            Object.Destroy(ScoreManager.Instance.gameObject);
            UnityHost.RunFrame(FRAME);
            UnityHost.Reset();
            Assert.DoesNotContain(Handlers(typeof(ScoreManager), "OnScoreChanged", null), h => h.Target is HUDWindow);
        }

        /// <summary>
        /// Reads the event's backing delegate field by name, static or instance. An event with no
        /// subscribers has a null field and yields an empty array.
        /// </summary>
        static System.Delegate[] Handlers(System.Type i_Type, string i_Event, object i_Owner) =>
            ((System.Delegate)i_Type.GetField(i_Event, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance).GetValue(i_Owner))?.GetInvocationList() ?? new System.Delegate[0];

        [Fact]
        public void Generator_BuildsFromThePlayList_RecyclesPassedTiles_AndStopsAfterTheBossTile()
        {
            PlayGame();
            // God mode keeps the hero alive so the run reaches the boss tile.
            GameplayManager.Instance.m_GodMode = true;
            var l_Built = new List<LevelTile>();
            // Adds each tile the first time it appears in LevelTiles, in that order, and reports
            // whether the boss tile has been built.
            System.Func<bool> l_Track = () =>
            {
                l_Built.AddRange(LevelManager.Instance.LevelTiles.Where(t => !l_Built.Contains(t)));
                return l_Built.Any(t => t.name == "BossTile");
            };
            RunUntil(l_Track, 60f);
            RunUntil(() => l_Track() && !LevelManager.Instance.LevelTiles.Contains(l_Built[0]), 20f);  // 200 units behind

            LevelPlayList l_List = Resources.Load<LevelPlayList>("LevelDesign/LevelPlayList");
            string[] l_Names = l_Built.Select(t => t.name).ToArray();
            // Leaving out the Run tiles, the named tiles must appear in exactly this order.
            Assert.Equal(new[] { "CornerRight", "WebswingIn", "WebswingA", "WebswingOut", "FreefallIn", "FreefallA", "FreefallOut", "PreBossA", "PreBossB", "BossTile" },
                         l_Names.Where(n => !n.StartsWith("Run")));
            Assert.Equal(15, l_Names.Length);  // 8 slots, 4 transition tiles, difficulty 0.5 of 3: 2 pre-boss tiles, the boss
            // Each of the first two tiles built must be one of the variations of the play list's
            // first two single-player slots.
            for (int i = 0; i < 2; i++)
            {
                Assert.Contains(l_Built[i].name, l_List.m_SinglePlayerTilePlayList[i].m_VariationList.Select(a => a.GetName()));
            }
            // Nothing is built after the boss tile, even once the first tile has been recycled.
            Assert.Equal("BossTile", LevelManager.Instance.LevelTiles.Last().name);
            Run(0.5f);  // pooled through the callback queue
            // A passed tile is disabled and moved under the PoolManager rather than destroyed.
            Assert.False(l_Built[0].gameObject.activeSelf);
            Assert.Equal(PoolManager.Instance.transform, l_Built[0].transform.parent);
            Assert.Empty(UnityHost.LoggedExceptions);
        }

        [Fact]
        public void Corner_TheCornerCuePlaysTheCameraTurnAndTheWorldTurnsToTheNextTile_ANewRunStartsStraight()
        {
            PlayGame();
            GameplayManager.Instance.m_GodMode = true;
            RunUntil(() => LevelManager.Instance.CurrentTile.name == "CornerRight", 20f);
            LevelTile l_Corner = LevelManager.Instance.CurrentTile;
            LevelTile l_After = LevelManager.Instance.LevelTiles[LevelManager.Instance.LevelTiles.IndexOf(l_Corner) + 1];
            // The tile after the corner is built turned 90° about y, checked to one decimal.
            Assert.Equal(90f, l_After.transform.eulerAngles.y, 1);

            // The CornerRT cue is set first, then the camera animation starts within 3 s. The hero
            // is in a cutscene while it plays.
            RunUntil(() => CameraController.Instance.AnimationId == CameraCue.AnimationId.CornerRT);
            RunUntil(() => CameraController.Instance.IsAnimationPlaying, 3f);
            Assert.True(Hero.IsInCutscene);
            RunUntil(() => !CameraController.Instance.IsAnimationPlaying, 3f);
            Run(2f);

            // After the turn, the next tile faces +z with its link back at x 0, so the world has
            // turned. The hero is out of the cutscene and back under the character container.
            Assert.Equal(1f, l_After.transform.forward.z, 2);
            Assert.Equal(0f, l_After.m_PreviousTileLink.position.x, 1);
            Assert.False(Hero.IsInCutscene);
            Assert.Equal(GameplayManager.Instance.m_CharacterContainer, Hero.transform.parent);

            GameplayManager.Instance.Reset(false);  // a new run (as after the L key) starts straight ahead,
            Run(0.5f);
            GameplayManager.Instance.Reset(false);  // even on a tile pooled while the world was turned
            LevelTile l_First = LevelManager.Instance.LevelTiles[0];
            // The first tile of the new run starts at the origin facing +z.
            Assert.Equal(Vector3.zero, l_First.m_PreviousTileLink.position);
            Assert.Equal(1f, l_First.transform.forward.z, 2);
            Assert.Empty(UnityHost.LoggedExceptions);
        }

        [Fact]
        public void Demo_LeftAloneTheAttractScreenPlaysItselfInGodModeUnderItsCallToAction_ThenReturnsToTheAttractMenu()
        {
            Boot();
            // With seed 3 and no key pressed, the attract screen starts the demo within 15 s, in
            // god mode and under its INSERT CREDITS label.
            Random.InitState(3);
            RunUntil(() => State is DemoState, 15f);
            Assert.True(GameplayManager.Instance.m_GodMode);
            Assert.Contains("[Windows/AttractModeWindow/Demo/LabelInsertCreditsDemo] INSERT CREDITS", m_Screen.ToString());

            // The demo scores within 10 s without the hero dying, and within 40 s it returns to
            // the attract menu with god mode off.
            RunUntil(() => Score > 0f, 10f);
            Assert.False(Hero.IsDeadOrDying);
            RunUntil(() => State is AttractMenuState, 40f);

            Assert.False(GameplayManager.Instance.m_GodMode);
            Assert.NotNull(WindowManager.Instance.GetWindow(WindowID.ID.AttractModeWindow));
            Assert.Empty(UnityHost.LoggedExceptions);
        }
    }
}
