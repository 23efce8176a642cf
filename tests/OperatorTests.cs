// The operator menu and the machine's saved state: settings changed with the keys are saved at once and read back
// after a restart, and the statistics page shows what the bookkeeping counted.
using System;
using System.IO;
using DRAVATRO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DRAVATRO.Tests
{
    public class OperatorTests : GameScene
    {
        const string POPUP = "[Windows/OperatorPopup/";

        static string SaveFile => Path.Combine(Application.persistentDataPath, "SaveGame.dat");

        static void Press(KeyCode i_Key, int i_Times = 1)
        {
            for (int i = 0; i < i_Times; i++)
            {
                UnityHost.PressKey(i_Key);
                Run(0.05f);
            }
        }

        /// <summary>
        /// The game's managers end and the start creates them again, as after a power cycle.
        /// </summary>
        static void Restart()
        {
            UnityHost.Reset();
            Boot();
        }

        /// <summary>
        /// The operator menu's row (or button) under the cursor is drawn green.
        /// </summary>
        static void AssertSelected(string i_Row)
        {
            Transform l_Row = WindowManager.Instance.GetWindow(WindowID.ID.OperatorPopup).transform.Find(i_Row);
            Assert.Equal(Color.green, l_Row.GetComponentsInChildren<Text>()[0].color);
        }

        /// <summary>
        /// Opens the menu and sets the price with the keys: select the first row, one step down per credit less.
        /// </summary>
        static void LowerPriceWithTheKeys(int i_Steps)
        {
            Press(KeyCode.O);
            AssertSelected("Operator/Generic/CreditsPerGame");
            Press(KeyCode.Keypad2);
            Press(KeyCode.Keypad3, i_Steps);
            Press(KeyCode.Keypad2);
        }

        [Fact]
        public void PriceChangedWithTheKeys_IsShownSavedAtOnceAndStillThereAfterARestart()
        {
            Boot();
            LowerPriceWithTheKeys(2);

            Assert.Contains(POPUP + "Operator/Generic/CreditsPerGame/Labels_Value] 2", m_Screen.ToString());
            Assert.True(File.Exists(SaveFile));

            Restart();
            Assert.Equal(2, OperatorMenu.Instance.CreditsPerGame);
            Assert.Contains("[Windows/AttractModeWindow/Menu/Player1/Credits] 0/2", m_Screen.ToString());
            Assert.Empty(UnityHost.LoggedExceptions);
        }

        [Fact]
        public void Restart_RaisesTheBonusTargetFromTheSavedScores()
        {
            Boot();
            ScoreManager.Instance.AddScore(500);
            SaveGameManager.Instance.SaveAllData();

            Restart();
            Assert.Equal(500, ScoreManager.Instance.UnscaledJackpotScore);
        }

        [Fact]
        public void OperatorKey_OutsideAttractMode_DoesNothing()
        {
            Boot();
            ArcadeManager.Instance.m_InAttractMode = false;
            Press(KeyCode.O);

            Assert.Null(WindowManager.Instance.GetWindow(WindowID.ID.OperatorPopup));
            Assert.False(OperatorMenu.Instance.m_IsOperatorActive);
        }

        [Fact]
        public void Resume_ClosesTheMenuAndAppliesTheAttractVolume()
        {
            Boot();
            Press(KeyCode.O);
            Press(KeyCode.Keypad3, 10);  // down the rows to the attract volume; Fixed tickets, a New Jersey row, is hidden
            AssertSelected("Operator/Generic/AttractModeVolume");
            Press(KeyCode.Keypad2);
            Press(KeyCode.Keypad3, 10);
            Press(KeyCode.Keypad2);
            Press(KeyCode.O);
            Run(1f);

            Assert.Null(WindowManager.Instance.GetWindow(WindowID.ID.OperatorPopup));
            Assert.Equal(0.5f, AudioListener.volume);
            Assert.Equal(10, OperatorMenu.Instance.AttractAudioVolume);
        }

        [Fact]
        public void StatsPage_ShowsTheCountedGameCreditsAndTickets_AndResetClearsThemWithTodaysDate()
        {
            Boot();
            Press(KeyCode.C, 4);  // four coins
            ArcadeManager.Instance.GiveTickets((ushort)7, (ushort)0, true);
            OperatorMenu.Instance.AddGame();
            OperatorMenu.Instance.LastResetYear = 2020;

            Press(KeyCode.O);
            Press(KeyCode.Keypad1, 4);  // up from the first row: Quit, Resume, Clear credits, Game stats
            AssertSelected("Operator/Bottom/GameStats");
            Press(KeyCode.Keypad2);
            string l_Today = DateTime.Now.Year + "/" + DateTime.Now.Month + "/" + DateTime.Now.Day;
            Assert.Contains(POPUP + "Stats/LifeTime/LT_Games/Labels_Value] 1", m_Screen.ToString());
            Assert.Contains(POPUP + "Stats/LifeTime/LT_Credits/Labels_Value] 4", m_Screen.ToString());
            Assert.Contains(POPUP + "Stats/LifeTime/LT_Tickets/Labels_Value] 7", m_Screen.ToString());
            Assert.Contains(POPUP + "Stats/SinceReset/LR_Credits/Labels_Value] 4", m_Screen.ToString());
            Assert.Contains(POPUP + "Stats/SinceReset/LR_Date/Labels_Value] 2020/", m_Screen.ToString());

            Press(KeyCode.Keypad3);
            AssertSelected("Stats/Buttons/ResetStats");
            Press(KeyCode.Keypad2);
            Assert.Contains(POPUP + "Stats/SinceReset/LR_Credits/Labels_Value] 0", m_Screen.ToString());
            Assert.Contains(POPUP + "Stats/SinceReset/LR_Date/Labels_Value] " + l_Today, m_Screen.ToString());
            Assert.Equal(0, OperatorMenu.Instance.LastResetTickets);
            Assert.Equal(4, OperatorMenu.Instance.LifeTimeCredits);
            Assert.Empty(UnityHost.LoggedExceptions);
        }
    }
}
