// The boss chase and fight, the end-of-game score and tickets, the bonus and high scores, and adaptive difficulty.
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

namespace DRAVATRO.Tests
{
    /// <summary>
    /// The tests play simulated frames of a sixtieth of a second each, with the randoms seeded,
    /// through one paid game of player one. They then check the boss, the score, the tickets, the
    /// bonus target and the difficulty.
    /// </summary>
    public class BossTests : GameScene
    {
        /// <summary>
        /// This is one frame step, used by RunUntil and Press.
        /// </summary>
        const float FRAME = 1f / 60f;

        // The game runs faster than real time here, so the board stand-in pays a ticket target out at the next look.
        public BossTests()
        {
            SetBoardEnv("KABOOM_TICKET_MS", "0");
        }

        /// <summary>
        /// These are short reads of the live state of the managers, so each assertion sees the
        /// values of that moment.
        /// </summary>
        static ScoreManager.ScoreInfos Score(PlayerID i_ID) => ScoreManager.Instance.GetPlayerScoreInfos(i_ID);
        /// <summary>
        /// PlayerID is cast to the int index that GetPlayerData takes.
        /// </summary>
        static BossManager.PlayersData Fighter(PlayerID i_ID) => BossManager.Instance.GetPlayerData((int)i_ID);
        static BossManager.BossState Step => BossManager.Instance.CurrentState;
        static GameState State => GameplayManager.Instance.CurrentState;
        static int BossLife => BossManager.Instance.CurrentBossHealth();

        /// <summary>
        /// Runs frames of FRAME until i_Done holds or i_Seconds of game time have passed, then
        /// fails with "timed out" if i_Done is still false. The default of 30 seconds is about 1800
        /// frames. The condition is checked before each frame, so a condition that is already true
        /// runs no frame.
        /// </summary>
        static void RunUntil(System.Func<bool> i_Done, float i_Seconds = 30f)
        {
            for (float l_Time = 0f; !i_Done() && l_Time < i_Seconds; l_Time += FRAME)
            {
                UnityHost.RunFrame(FRAME);
            }
            // i_Done is called once more here, so a callback that is passed through it runs one
            // extra time.
            Assert.True(i_Done(), "timed out");
        }

        /// <summary>
        /// Player one's button (W).
        /// </summary>
        static void Press()
        {
            UnityHost.PressKey(KeyCode.W);
            // Two frames follow the key, so the assertions after a Press see its result.
            Run(2 * FRAME);
        }

        /// <summary>
        /// A paid game of player one as in the start (credits, the select key), its run played by god mode through
        /// the play list and the pre-boss chase up to the boss cue (or i_Until); the fight is left to the test.
        /// Randoms are seeded.
        /// </summary>
        static void PlayToTheBoss(System.Action i_EachFrame = null, System.Func<bool> i_Until = null)
        {
            // A fresh Boot happens first, so each test starts its game from the same state.
            Boot();
            // The seed is set after Boot, so the draws that the game itself makes start from seed
            // 8.
            Random.InitState(8);
            DifficultyManager.Instance.CurrentDifficulty = 0.5f;
            // Four presses of C pay the credits. Keypad2 then starts the game of player one.
            for (int i = 0; i < 4; i++)
            {
                UnityHost.PressKey(KeyCode.C);
                Run(2 * FRAME);
            }
            UnityHost.PressKey(KeyCode.Keypad2);
            // God mode carries the run up to the boss cue and is switched off afterwards, so the
            // fight depends on the presses of the test.
            GameplayManager.Instance.m_GodMode = true;
            RunUntil(() =>
            {
                // i_EachFrame rides on the condition of RunUntil, so it runs before every frame
                // and once more at the end.
                i_EachFrame?.Invoke();
                return i_Until == null ? State is BossState : i_Until();
            }, 150f);
            GameplayManager.Instance.m_GodMode = false;
        }

        /// <summary>
        /// Runs the fight to the next lit prompt of player one (a QTE's slow motion).
        /// </summary>
        static void RunToPrompt()
        {
            // The wait ends on the first frame of an attack in which the prompt of player one is
            // lit.
            RunUntil(() => Step == BossManager.BossState.Attack && Fighter(PlayerID.One).m_ReflexTriggerActive);
        }

        [Fact]
        public void Boss_ReachedFromThePlayList_ChasesAndShootsThenTheFightStarts()
        {
            // Both flags only ever turn on across the frames, so each records whether its event
            // happened at any point of the run.
            bool l_Shot = false, l_SlowMotion = false;
            PlayToTheBoss(() =>
            {
                // m_Boss can be null before the pre-boss starts, so it is checked before its
                // animator is read.
                l_Shot |= BossManager.Instance.m_Boss != null && BossManager.Instance.m_Boss.m_BossAnimator.GetCurrentAnimatorStateInfo(0).IsName("ShootBurst");
                l_SlowMotion |= Time.timeScale < 0.9f;
            });

            Assert.True(LevelManager.Instance.PreBossActivated);
            Assert.True(l_Shot, "the boss-attack obstacle made the boss shoot");
            Assert.True(l_SlowMotion, "the boss attack slowed time down");
            Assert.NotNull(WindowManager.Instance.GetWindow(WindowID.ID.BossFightWindow));
            // The fight is expected to open in Intro and to reach Rumble within 5 seconds.
            Assert.Equal(BossManager.BossState.Intro, Step);
            Assert.Contains("Beat Vulture!", m_Screen.ToString());
            RunUntil(() => Step == BossManager.BossState.Rumble, 5f);
            Assert.Empty(UnityHost.LoggedExceptions);
        }

        /// <summary>
        /// This test runs two games in a row without the play list. The second game must get the
        /// same Boss instance back, and its burst must still play after the first attack was cut
        /// off.
        /// </summary>
        [Fact]
        public void PreBoss_AGameOverDuringAnAttack_TheBossTakenAgainFromThePoolStillShoots()
        {
            Boot();
            GameplayManager.Instance.OnGameStart();
            BossManager.Instance.StartPreBoss();
            Boss l_Boss = BossManager.Instance.m_Boss;
            l_Boss.RequestShootLane(LevelManager.eLane.CENTER_LANE);
            Run(0.2f);
            // 0.2 seconds into the lane attack is enough for the attack to be under way when the
            // game ends.
            GameplayManager.Instance.OnGameOver();  // the lane attack under way: the boss goes back to the pool

            GameplayManager.Instance.OnGameStart();
            BossManager.Instance.StartPreBoss();
            Assert.Same(l_Boss, BossManager.Instance.m_Boss);
            l_Boss.RequestShootBurst(LevelManager.eLane.LEFT_LANE);
            Run(0.2f);
            Assert.True(l_Boss.m_BossAnimator.GetCurrentAnimatorStateInfo(0).IsName("ShootBurst"));
            Assert.Empty(UnityHost.LoggedExceptions);
        }

        /// <summary>
        /// The game stops inside the slow motion of the boss attack, the run is restarted, and one
        /// second into the new play Time.timeScale must be back at 1.
        /// </summary>
        [Fact]
        public void PreBoss_TheRunRestartedDuringTheBossAttackSlowMotion_GoesOnAtFullSpeed()
        {
            // With i_Until given, PlayToTheBoss returns on the first frame with a time scale under
            // 0.9, rather than at the boss cue.
            PlayToTheBoss(null, () => Time.timeScale < 0.9f);
            // L restarts the run, as the wait for IntroState and then PlayState shows.
            UnityHost.PressKey(KeyCode.L);
            RunUntil(() => State is IntroState, 1f);
            RunUntil(() => State is PlayState, 15f);
            Run(1f);
            Assert.Equal(1f, Time.timeScale);
        }

        /// <summary>
        /// A press on a lit prompt takes 3 from the life of the boss and adds 2 to the unscaled
        /// score. A press before the next prompt lights costs player one that prompt, and a later
        /// press changes nothing.
        /// </summary>
        [Fact]
        public void Fight_APressOnALitPromptScoresAndHurts_APressBeforeItLocksThePlayerOut()
        {
            PlayToTheBoss();
            RunToPrompt();
            int l_Life = BossLife;
            float l_Score = Score(PlayerID.One).UnScaledFloatScore;
            Press();
            Assert.Equal(l_Life - 3, BossLife);
            Assert.Equal(l_Score + 2f, Score(PlayerID.One).UnScaledFloatScore);
            Assert.False(Fighter(PlayerID.One).m_ReflexTriggerActive);

            // The next attack: a press while its prompt is still unlit.
            RunUntil(() => Step != BossManager.BossState.Attack);
            // The first wait leaves the current attack and this one reaches the next attack, so
            // the press lands before that attack's prompt lights.
            RunUntil(() => Step == BossManager.BossState.Attack);
            Press();
            Assert.False(Fighter(PlayerID.One).m_CanHitTrigger);
            ReflexTrigger l_Prompt = WindowManager.Instance.GetWindow<BossFightWindow>().m_P1Trigger;
            // The test waits for the missed marker, which shows the prompt that player one was
            // locked out of.
            RunUntil(() => l_Prompt.m_Missed.activeSelf, 3f);
            Assert.False(Fighter(PlayerID.One).m_ReflexTriggerActive);
            Press();
            // The life and the score are still at their values after the first hit.
            Assert.Equal(l_Life - 3, BossLife);
            Assert.Equal(l_Score + 2f, Score(PlayerID.One).UnScaledFloatScore);
            Assert.Empty(UnityHost.LoggedExceptions);
        }

        /// <summary>
        /// Six presses in the beat-down cost the boss 6 life and add 3 to the score: 1 life and 0.5
        /// points per press. The score is compared to 3 decimals.
        /// </summary>
        [Fact]
        public void BeatDown_EachPressScoresAndHurts()
        {
            PlayToTheBoss();
            RunUntil(() => Step == BossManager.BossState.ConfrontationAttack);
            int l_Life = BossLife;
            float l_Score = Score(PlayerID.One).UnScaledFloatScore;
            for (int i = 0; i < 6; i++)
            {
                Press();
            }
            Assert.Equal(l_Life - 6, BossLife);
            Assert.Equal(l_Score + 3f, Score(PlayerID.One).UnScaledFloatScore, 3);
            Assert.Empty(UnityHost.LoggedExceptions);
        }

        /// <summary>
        /// Presses go on until the beat-down ends, so the boss is beaten. The tickets, the credits,
        /// the difficulty and the lifetime counters are then checked at the results and after the
        /// return to attract.
        /// </summary>
        [Fact]
        public void Finale_TheBossBeatenWinsTheBonus_TicketsArePaidTheCreditsChargedTheDifficultyRaised()
        {
            PlayToTheBoss();
            RunUntil(() => Step == BossManager.BossState.ConfrontationAttack);
            while (Step == BossManager.BossState.ConfrontationAttack)
            {
                Press();
            }
            Assert.Equal(BossManager.BossState.Finale, Step);
            Assert.True(BossLife <= 0);
            Assert.True(Score(PlayerID.One).m_HasBeatBoss);
            Assert.Equal(Character.DeathType.BossWin, LevelManager.Instance.Characters[0].PlayerDeathType);

            RunUntil(() => State is ResultState, 5f);
            int l_Score = Score(PlayerID.One).ScaledScore;
            // The end-of-game tickets make up the rest to 1000: for example, a scaled score of 240
            // gives 760.
            Assert.Equal(1000 - l_Score, Score(PlayerID.One).m_EndGameTickets);
            string l_Screen = m_Screen.ToString();
            Assert.Contains("[ResultWindow(Clone)/Container/1P_Win/Score] " + l_Score, l_Screen);
            Assert.Contains("[ResultWindow(Clone)/Container/1P_Win/Tickets/Value] 1000", l_Screen);
            Assert.Contains("[ResultWindow(Clone)/Container/1P_Win/Jackpot/Value] 1000", l_Screen);
            // The difficulty is expected to rise from the 0.5 that PlayToTheBoss set to 1 after
            // the win.
            Assert.Equal(1f, DifficultyManager.Instance.CurrentDifficulty);
            Assert.Equal(0, KaboomManager.Instance.GetCoinCount(PlayerID.One));
            Assert.Equal(1, OperatorMenu.Instance.LifeTimeGames);

            RunUntil(() => State is AttractMenuState, 15f);
            ushort l_Owed = 0, l_Unused = 0;
            ArcadeManager.Instance.GetTicketsOwed(ref l_Owed, ref l_Unused);
            Assert.Equal(0, l_Owed);
            Assert.Equal(1000, OperatorMenu.Instance.LifeTimeTickets);
            Assert.Empty(UnityHost.LoggedExceptions);
        }

        /// <summary>
        /// No press is made in the fight, so the boss reaches the finale with life left.
        /// </summary>
        [Fact]
        public void Finale_WithLifeLeftTheBossEscapes_NoBonus_TheDifficultyLowered()
        {
            PlayToTheBoss();
            RunUntil(() => Step == BossManager.BossState.Finale);
            Assert.True(BossLife > 0);
            Assert.False(Score(PlayerID.One).m_HasBeatBoss);
            Assert.Equal(Character.DeathType.BossFail, LevelManager.Instance.Characters[0].PlayerDeathType);

            RunUntil(() => State is ResultState, 5f);
            Assert.Equal(0, Score(PlayerID.One).m_BonusScore);
            Assert.Contains("[ResultWindow(Clone)/Container/1P_Lose/Score]", m_Screen.ToString());
            // The difficulty is expected to drop from 0.5 by 1/200, to 0.495, compared to 5
            // decimals.
            Assert.Equal(0.5f - 1f / 200, DifficultyManager.Instance.CurrentDifficulty, 5);
            Assert.Empty(UnityHost.LoggedExceptions);
        }

        /// <summary>
        /// The all-time high score and the difficulty are expected to survive UnityHost.Reset and a
        /// second Boot.
        /// </summary>
        [Fact]
        public void HighScoreAndDifficulty_KeptAcrossARestart()
        {
            PlayToTheBoss();
            RunUntil(() => State is ResultState);
            int l_Score = Score(PlayerID.One).UnScaledScore;
            float l_Difficulty = DifficultyManager.Instance.CurrentDifficulty;
            Assert.True(l_Score > 0);
            Assert.Equal(l_Score, ScoreManager.Instance.AllTimeHighscore);

            UnityHost.Reset();
            Boot();
            Assert.Equal(l_Score, ScoreManager.Instance.AllTimeHighscore);
            Assert.Equal(l_Difficulty, DifficultyManager.Instance.CurrentDifficulty);
        }

        /// <summary>
        /// The end-of-game tickets of player one after a game scored i_Score (fed to nobody here).
        /// </summary>
        static int EndOfGameTickets(float i_Score, bool i_BeatBoss = false)
        {
            // Starts a new game for player one, adds i_Score, sets the boss flag by hand before
            // SetupFinalScore and returns the end-of-game tickets that it computed.
            ScoreManager.Instance.StartNewGame(PlayerID.One);
            ScoreManager.Instance.AddToScore(PlayerID.One, i_Score, true, false);
            Score(PlayerID.One).m_HasBeatBoss = i_BeatBoss;
            ScoreManager.Instance.SetupFinalScore(PlayerID.One);
            return Score(PlayerID.One).m_EndGameTickets;
        }

        /// <summary>
        /// With TicketFeedTime 0, a score of 7 is topped up to the minimum of 10, while 25 pays 25.
        /// With a continuous feed, 7 gives 3, which is 10 less the 7 fed during play, and the total
        /// stays 10.
        /// </summary>
        [Fact]
        public void EndOfGameTickets_MinimumPayoutTopsUpALowScore_LessWhatTheContinuousFeedPaid()
        {
            Boot();
            OperatorMenu.Instance.MinimumPayout = 10;
            OperatorMenu.Instance.TicketFeedTime = 0; // all at the end
            Assert.Equal(10, EndOfGameTickets(7));
            Assert.Equal(25, EndOfGameTickets(25));
            OperatorMenu.Instance.TicketFeedTime = 1; // continuous: the 7 went out during play
            Assert.Equal(3, EndOfGameTickets(7));
            Assert.Equal(10, Score(PlayerID.One).m_TotalScore);
        }

        /// <summary>
        /// Fixed tickets pay 5 whatever the score or the boss result. With TicketValue 2, the
        /// expected 6 is the 5 rounded up to an even count.
        /// </summary>
        [Fact]
        public void EndOfGameTickets_FixedTicketsWhateverTheScore_EvenWithTicketValue2()
        {
            Boot();
            OperatorMenu.Instance.FixedTickets = 5;
            Assert.Equal(5, EndOfGameTickets(30));
            Assert.Equal(5, EndOfGameTickets(30, true));
            OperatorMenu.Instance.TicketValue = 2;
            Assert.Equal(6, EndOfGameTickets(0));
        }

        /// <summary>
        /// With TicketValue 2, the score 13 pays 14. At 0.5 tickets per point, 27 gives 13.5, and
        /// the expected pay is again 14, the next even count.
        /// </summary>
        [Fact]
        public void EndOfGameTickets_TicketValue2RoundsAnOddScoreUp()
        {
            Boot();
            OperatorMenu.Instance.TicketFeedTime = 0;
            OperatorMenu.Instance.TicketValue = 2;
            Assert.Equal(14, EndOfGameTickets(13));
            OperatorMenu.Instance.TicketPerScore = 0.5f;
            Assert.Equal(14, EndOfGameTickets(27));
        }

        /// <summary>
        /// With the feed setting that Boot leaves, a win pays 70: the payout of 100 less the 30 fed
        /// during play. With the feed at 0 it pays 100. A loss or ActivateBonus 0 pays just the 30.
        /// </summary>
        [Fact]
        public void EndOfGameTickets_TheBonusPaysItsPayoutLessWhatTheContinuousFeedPaid()
        {
            Boot();
            OperatorMenu.Instance.JackpotPayout = 100;
            Assert.Equal(70, EndOfGameTickets(30, true));
            Assert.Equal(100, Score(PlayerID.One).m_BonusScore);
            OperatorMenu.Instance.TicketFeedTime = 0;
            Assert.Equal(100, EndOfGameTickets(30, true));
            Assert.Equal(30, EndOfGameTickets(30, false));
            OperatorMenu.Instance.ActivateBonus = 0;
            Assert.Equal(30, EndOfGameTickets(30, true));
        }

        /// <summary>
        /// The end of a game as the results join it: the final score, then the bonus target.
        /// </summary>
        static void EndGame(float i_Score)
        {
            // Computes the final score first and then adjusts the bonus target, in the order the
            // comment above gives.
            EndOfGameTickets(i_Score);
            ScoreManager.Instance.AjustJackpotValue();
        }

        /// <summary>
        /// With three games as the average, a game of 130 over the target of 120 lifts it to 140,
        /// and a game of 200 lifts it to 200. Two low games leave it at 200, and the third lowers
        /// it by 20 to 180.
        /// </summary>
        [Fact]
        public void BonusTarget_RisesAfterAWin_FallsAfterTheSetNumberOfGamesWithout()
        {
            Boot();
            OperatorMenu.Instance.AverageGamesToWinBonus = 3;
            Assert.Equal(120, ScoreManager.Instance.JackpotScore);
            EndGame(130);
            Assert.Equal(140, ScoreManager.Instance.JackpotScore);
            EndGame(200);
            Assert.Equal(200, ScoreManager.Instance.JackpotScore);
            EndGame(10);
            EndGame(10);
            Assert.Equal(200, ScoreManager.Instance.JackpotScore);
            EndGame(10);
            Assert.Equal(180, ScoreManager.Instance.JackpotScore);

            // A bonus every game on average: the target rises to the lowest score saved.
            ScoreManager.Instance.AddScore(300);
            ScoreManager.Instance.AddScore(250);
            OperatorMenu.Instance.BonusGameAverage = 1;
            ScoreManager.Instance.InitJackpot();
            // The expected 250 is the lower of the two scores that were added.
            Assert.Equal(250, ScoreManager.Instance.JackpotScore);
        }

        /// <summary>
        /// The attack delay is expected to be 0.6 at difficulty 0 and 0.3 at difficulty 1, compared
        /// to 3 decimals, with a higher difficulty index for the harder setting.
        /// </summary>
        [Fact]
        public void Difficulty_HarderGivesTheFasterBossTweaks()
        {
            Boot();
            Assert.Equal(0.6f, BossDelayAt(0f), 3);
            int l_Easy = DifficultyManager.Instance.CurrentDifficultyIndex;
            Assert.Equal(0.3f, BossDelayAt(1f), 3);
            Assert.True(DifficultyManager.Instance.CurrentDifficultyIndex > l_Easy, "the harder setting is picked at the game start");
        }

        /// <summary>
        /// The difficulty is set before OnGameStart, as the index is picked at the start of the
        /// game. The game is ended again, so the next call starts from a game over as well.
        /// </summary>
        static float BossDelayAt(float i_Difficulty)
        {
            DifficultyManager.Instance.CurrentDifficulty = i_Difficulty;
            GameplayManager.Instance.OnGameStart();
            BossManager.Instance.StartPreBoss();
            float l_Delay = BossManager.Instance.GetAttackDelay();
            GameplayManager.Instance.OnGameOver();
            return l_Delay;
        }
    }
}
