// The cabinet: coins and credits, players ready, ticket payout and its backup, the feeder error popup, on each board's
// stand-in library (stubs/boards), in a scene built as the start builds it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using DRAVATRO;
using KaboomAdrioFxDllWrapper;
using KaboomAdrioFxPlusDllWrapper;
using UnityEngine;
using Xunit;

namespace DRAVATRO.Tests
{
    /// <summary>
    /// Deriving from GameScene gives each test a freshly reset host, its own work folder for save
    /// and backup files, and the three board variables put back afterwards. Tests in the assembly
    /// run one at a time, because those variables belong to the whole process.
    /// </summary>
    public class CabinetTests : GameScene
    {
        // The four-feeder library's feeder counters (its wrapper is internal to the game).
        [StructLayout(LayoutKind.Sequential)]
        struct FeededTickets
        {
            /// <summary>
            /// The fields mirror the native struct in order and width. With Sequential layout the
            /// library writes into them by position, so reordering or widening one would shift
            /// every count read back.
            /// </summary>
            public ushort m_Count1, m_Count2, m_Count3, m_Count4, m_Empty;
        }
        /// <summary>
        /// The entry point is looked up by name in the four-feeder library on the first call.
        /// FeederCounts treats a return of 0 as success.
        /// </summary>
        [DllImport("KaboomAdrioFxPlusFourFeeders", EntryPoint = "GetTicketFeederCountAdrio5")]
        static extern byte GetFourFeedersCount(ref FeededTickets o_Fed);

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test, after
        /// GameScene's constructor has reset the host and saved the board variables.
        /// </summary>
        public CabinetTests()
        {
            // The flag is static, so it is cleared here for every test rather than left as an
            // earlier test or scene set it.
            DRAVATROInputManager.INPUTS_LOCKED = false;
            SetBoardEnv("KABOOM_TICKET_MS", "0"); // a target is paid out at the next look: no waiting in real time
        }

        /// <summary>
        /// Quitting comes first, while the work folder and board variables are still in place.
        /// base.Dispose then resets the host, deletes the folder and restores the variables.
        /// </summary>
        public override void Dispose()
        {
            // Power off, so that the boards close their libraries.
            UnityHost.Quit();
            base.Dispose();
        }

        /// <summary>
        /// The start's scene, with the manager prefab's board and backup settings changed.
        /// </summary>
        static void BootWith(KaboomManager.KaboomBoard i_Board = KaboomManager.KaboomBoard.KaboomAdrioFx, bool i_Backups = false)
        {
            // The fields are set on the prefab loaded from Resources before Boot runs, so a
            // manager instantiated from it during the boot starts with this board and these backup
            // flags.
            KaboomManager l_Prefab = ((GameObject)Resources.Load("Managers/KaboomManager")).GetComponent<KaboomManager>();
            l_Prefab.m_KaboomBoard = i_Board;
            // One argument drives both backup flags, so a test gets coin and ticket backups
            // together or neither.
            l_Prefab.m_BackupCoins = i_Backups;
            l_Prefab.m_BackupTickets = i_Backups;
            Boot();
        }

        /// <summary>
        /// The game quits and starts again with the backups on and a full feeder paying at once.
        /// </summary>
        static void RestartWithBackups()
        {
            // Quit and Reset tear the scene down but leave the current directory alone, so backup
            // files written to the work folder are still there for the next boot.
            UnityHost.Quit();
            UnityHost.Reset();
            // The board library reads these variables when it opens, so they are set before
            // BootWith. The ticket time goes back to 0, and the stock variable is removed,
            // dropping any limit the test set before the restart.
            SetBoardEnv("KABOOM_TICKET_MS", "0");
            SetBoardEnv("KABOOM_TICKET_STOCK", null);
            BootWith(i_Backups: true);
            // Two seconds beyond Boot's one give the game time to pay any restored tickets before
            // the test checks the feeder.
            Run(2f);
        }

        /// <summary>
        /// Two frames run after each press before the next one, so n presses take n × 2/60 s of
        /// game time. For example, four presses take about 0.133 s.
        /// </summary>
        static void Press(KeyCode i_Key, int i_Times = 1)
        {
            for (int i = 0; i < i_Times; i++)
            {
                UnityHost.PressKey(i_Key);
                Run(2f / 60f);
            }
        }

        /// <summary>
        /// This reads the manager's coin counter for the player, not the credits text shown on
        /// screen.
        /// </summary>
        static ushort Coins(PlayerID i_ID) => KaboomManager.Instance.GetCoinCount(i_ID);

        /// <summary>
        /// Find returns null when the Menu/PlayerN/Ready path is missing, so a changed window
        /// layout fails here with an exception rather than reading as false.
        /// </summary>
        static bool IsReadyShown(int i_Player) =>
            WindowManager.Instance.GetWindow(WindowID.ID.AttractModeWindow).transform.Find("Menu/Player" + i_Player + "/Ready").gameObject.activeSelf;

        /// <summary>
        /// The call must return NO_ERROR or the test fails here. The empty value is filled by the
        /// library but not returned.
        /// </summary>
        static ushort SingleFeederCount()
        {
            ushort l_Count = 0;
            ushort l_Empty = 0;
            Assert.Equal(KaboomAdrioFxDll.KABOOM_DLL_ERROR.NO_ERROR, KaboomAdrioFxDll.GetTicketFeederCount(ref l_Count, ref l_Empty));
            return l_Count;
        }

        /// <summary>
        /// Callers compare the whole array, so its length matters. The two single-feeder boards
        /// give one count. Every other board, the two-feeder one included, takes the default branch
        /// and gives four counts read from the four-feeder library.
        /// </summary>
        static ushort[] FeederCounts(KaboomManager.KaboomBoard i_Board)
        {
            ushort l_Count = 0;
            ushort l_Empty = 0;
            switch (i_Board)
            {
                case KaboomManager.KaboomBoard.KaboomAdrioFx:
                    return new[] { SingleFeederCount() };
                case KaboomManager.KaboomBoard.KaboomAdrioFxPlus:
                    Assert.Equal(KaboomAdrioFxPlusDll.KABOOM_DLL_ERROR.NO_ERROR, KaboomAdrioFxPlusDll.GetTicketFeederCount(ref l_Count, ref l_Empty));
                    return new[] { l_Count };
                default:
                    var l_Fed = new FeededTickets();
                    // This entry point reports success as 0 rather than as an error enum.
                    Assert.Equal(0, GetFourFeedersCount(ref l_Fed));
                    return new[] { l_Fed.m_Count1, l_Fed.m_Count2, l_Fed.m_Count3, l_Fed.m_Count4 };
            }
        }

        [Fact]
        public void Coins_FourPressesOfC_ReadyPlayerOneAtTheDefaultPrice()
        {
            BootWith();
            Press(KeyCode.C, 4);
            Run(2f);

            // The price is checked first, because the coin count and the 3/4 and 4/4 texts below
            // assume 4 credits per game.
            Assert.Equal(4, OperatorMenu.Instance.CreditsPerGame);
            Assert.Equal(4, Coins(PlayerID.One));
            Assert.True(ArcadeManager.Instance.IsPlayerPlaying(PlayerID.One));
            Assert.False(ArcadeManager.Instance.IsPlayerPlaying(PlayerID.Two));
            Assert.True(IsReadyShown(1));
            Assert.False(IsReadyShown(2));
            // m_Screen holds everything the host wrote since the test began, so Contains finds
            // text shown at any frame, such as the 3/4 seen before the fourth coin.
            string l_Screen = m_Screen.ToString();
            Assert.Contains("[Windows/AttractModeWindow/Menu/Player1/Credits] 3/4", l_Screen);
            Assert.Contains("[Windows/AttractModeWindow/Menu/Player1/Credits] 4/4", l_Screen);
            Assert.Contains("[Windows/AttractModeWindow/Waiting/WaitingCounter] 8", l_Screen);
            Assert.Empty(UnityHost.LoggedExceptions);
        }

        /// <summary>
        /// Three coins are one short of the price of 4: they stay on player one and nobody is
        /// readied.
        /// </summary>
        [Fact]
        public void Coins_ThreePressesOfC_DoNotReadyAnyone()
        {
            BootWith();
            Press(KeyCode.C, 3);
            Run(1f);

            Assert.Equal(3, Coins(PlayerID.One));
            Assert.False(ArcadeManager.Instance.IsPlayerPlaying(PlayerID.One));
            Assert.False(IsReadyShown(1));
        }

        [Fact]
        public void FreePlay_TheLeftButtonReadiesPlayerOneWithoutCoins()
        {
            BootWith();
            // A price of 0 is free play. The short run puts frames between the setting change and
            // the W press.
            OperatorMenu.Instance.CreditsPerGame = 0;
            Run(0.1f);
            Press(KeyCode.W);
            Run(2f);

            Assert.Equal(0, Coins(PlayerID.One));
            Assert.True(ArcadeManager.Instance.IsPlayerPlaying(PlayerID.One));
            Assert.False(ArcadeManager.Instance.IsPlayerPlaying(PlayerID.Two));
            Assert.True(IsReadyShown(1));
            Assert.Contains("[Windows/AttractModeWindow/Waiting/WaitingCounter] 8", m_Screen.ToString());
        }

        /// <summary>
        /// Eight coins on player one pay for two games, and Up then asks player two to join.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SharedCredits_PlayerTwoJoinsOnPlayerOnesSurplus_OnlyWhenTheSettingAllows(bool i_Sharing)
        {
            BootWith();
            OperatorMenu.Instance.CanShareCredits = i_Sharing ? OperatorMenu.SHARING_ACTIVE : OperatorMenu.SHARING_INACTIVE;
            Press(KeyCode.C, 8);
            Run(0.5f);
            Press(KeyCode.UpArrow);
            Run(0.5f);

            Assert.True(ArcadeManager.Instance.IsPlayerPlaying(PlayerID.One));
            Assert.Equal(i_Sharing, ArcadeManager.Instance.IsPlayerPlaying(PlayerID.Two));
            Assert.Equal(i_Sharing, IsReadyShown(2));
            // With sharing on, one game's worth moves across, so player one goes 8 → 4 and player
            // two 0 → 4. With sharing off, player one keeps 8 and player two stays at 0 and out.
            Assert.Equal(i_Sharing ? 4 : 8, Coins(PlayerID.One));
            Assert.Equal(i_Sharing ? 4 : 0, Coins(PlayerID.Two));
        }

        [Theory]
        [InlineData(1, 5)] // 3 + 2 units, a ticket each
        [InlineData(2, 3)] // 5 units rounded up to 6 at the end of the game, two a ticket
        public void EndOfGameTickets_AreCountedOutByTheFeeder_AtTheTicketValue(int i_TicketValue, int i_Fed)
        {
            BootWith();
            OperatorMenu.Instance.TicketValue = i_TicketValue;
            // The first two arguments are the tickets for player one and player two: 3 + 2 = 5
            // units in all.
            ArcadeManager.Instance.GiveTickets(3, 2, true);
            Run(3f);

            Assert.Equal(i_Fed, SingleFeederCount());
            Assert.False(ArcadeManager.Instance.IsTicketFeederBusy());
            // Both owed counters start at 1 so the zero-sum assert proves GetTicketsOwed wrote
            // both: left unwritten they would add up to 2.
            ushort l_Owed1 = 1;
            ushort l_Owed2 = 1;
            ArcadeManager.Instance.GetTicketsOwed(ref l_Owed1, ref l_Owed2);
            Assert.Equal(0, l_Owed1 + l_Owed2);
            Assert.False(ArcadeManager.Instance.FeederHasError());
        }

        [Fact]
        public void EmptyFeeder_OpensThePopupWithTheTicketsOwed_TheOperatorKeyAcknowledges_ThenOwedTicketsResume()
        {
            SetBoardEnv("KABOOM_TICKET_STOCK", "5");
            SetBoardEnv("KABOOM_TICKET_REFILL_MS", "2000");
            BootWith();
            // The stopwatch starts just after boot. The later check that under 2000 ms have passed
            // shows it was the operator key, not the library's refill, that cleared the error.
            Stopwatch l_SinceEmpty = Stopwatch.StartNew();
            ArcadeManager.Instance.GiveTickets(9, 0, true);
            Run(2f);

            // With a stock of 5, only 5 of the 9 tickets come out before the feeder runs empty.
            Assert.Equal(5, SingleFeederCount());
            Assert.True(ArcadeManager.Instance.FeederHasError());
            Assert.IsType<ErrorPopup>(WindowManager.Instance.GetWindow(WindowID.ID.ErrorPopup));
            ushort l_Owed1 = 0;
            ushort l_Owed2 = 0;
            ArcadeManager.Instance.GetTicketsOwed(ref l_Owed1, ref l_Owed2);
            // 9 given and 5 fed leave at most 4 owed. The popup text must show the same number
            // that GetTicketsOwed reports.
            Assert.InRange(l_Owed1, 1, 4);
            string l_Screen = m_Screen.ToString();
            Assert.Contains("[Windows/ErrorPopup/Title] OUT OF TICKETS", l_Screen);
            Assert.Contains("The ticket dispenser is empty.\n\nP1 " + l_Owed1 + " TICKETS", l_Screen);

            // O opens no operator popup here while the error is up: it acknowledges the error, and
            // both windows are checked closed below.
            Press(KeyCode.O);
            Run(0.5f);
            Assert.True(l_SinceEmpty.ElapsedMilliseconds < 2000, "the feeder was refilled before the operator key");
            Assert.False(ArcadeManager.Instance.FeederHasError());
            Assert.Null(WindowManager.Instance.GetWindow(WindowID.ID.ErrorPopup));
            Assert.Null(WindowManager.Instance.GetWindow(WindowID.ID.OperatorPopup));

            // The attendant reloads the feeder (5 tickets), which goes on with what it owes.
            Thread.Sleep(Math.Max(0, 2300 - (int)l_SinceEmpty.ElapsedMilliseconds));
            // The sleep above waits until 2300 ms after the stopwatch started, 300 ms past the
            // refill time, or not at all if that time has passed. This second of frames then lets
            // the owed tickets come out, taking the total from 5 to 9.
            Run(1f);
            Assert.Equal(9, SingleFeederCount());
            ArcadeManager.Instance.GetTicketsOwed(ref l_Owed1, ref l_Owed2);
            Assert.Equal(0, l_Owed1);
            Assert.False(ArcadeManager.Instance.FeederHasError());
            Assert.Empty(UnityHost.LoggedExceptions);
        }

        [Theory]
        [InlineData(KaboomManager.KaboomBoard.KaboomAdrioFx)]
        [InlineData(KaboomManager.KaboomBoard.KaboomAdrioFxPlus)]
        [InlineData(KaboomManager.KaboomBoard.KaboomAdrioFxPlusFourFeeders)]
        public void JammedFeeder_OpensThePopup_AndKeepsTheTicketsOwed(KaboomManager.KaboomBoard i_Board)
        {
            SetBoardEnv("KABOOM_TICKET_MS", "600000"); // no ticket comes out: the counter stands still
            BootWith(i_Board);
            ArcadeManager.Instance.GiveTickets(9, 0, true);
            // Eight seconds is far short of one 600000 ms ticket, so the counter never moves while
            // the game watches it.
            Run(8f);

            Assert.True(ArcadeManager.Instance.FeederHasError());
            ushort l_Owed1 = 0;
            ushort l_Owed2 = 0;
            ArcadeManager.Instance.GetTicketsOwed(ref l_Owed1, ref l_Owed2);
            // All 9 stay owed: the error keeps the debt instead of dropping it.
            Assert.Equal(9, l_Owed1);
        }

        [Fact]
        public void Backups_CoinsAndTicketsOwed_AreRestoredAfterARestart()
        {
            SetBoardEnv("KABOOM_TICKET_STOCK", "2");
            BootWith(i_Backups: true);
            Press(KeyCode.C, 3);
            ArcadeManager.Instance.GiveTickets(5, 0, true);
            // A stock of 2 lets 2 of the 5 tickets out, leaving 3 owed, and the 3 coins stay below
            // the price of 4.
            Run(2f);
            Assert.Equal(2, SingleFeederCount());

            RestartWithBackups();

            Assert.Equal(3, Coins(PlayerID.One));
            Assert.Contains("[Windows/AttractModeWindow/Menu/Player1/Credits] 3/4", m_Screen.ToString());
            // The count after the restart holds only what the new boot fed: the 3 restored from
            // the backup.
            Assert.Equal(3, SingleFeederCount());
            Assert.False(ArcadeManager.Instance.IsTicketFeederBusy());
            Assert.Empty(UnityHost.LoggedExceptions);
        }

        [Fact]
        public void Backups_ClearCreditsDuringAPayout_LeavesNoTicketsOwed()
        {
            // At 100 ms a ticket, 50 tickets take about 5 s, so after 1 s the payout is still
            // running and the backup file still shows tickets for player one.
            SetBoardEnv("KABOOM_TICKET_MS", "100");
            BootWith(i_Backups: true);
            ArcadeManager.Instance.GiveTickets(50, 0, true);
            Run(1f);
            // The relative path resolves in the test's work folder, which GameScene made the
            // current directory.
            Assert.DoesNotContain("\"Tickets1\": \"0\"", File.ReadAllText("ArcadeTickets"));
            Press(KeyCode.O);
            // The clear handler is called directly on the popup that O opened, without clicking
            // the button.
            Assert.IsType<OperatorPopup>(WindowManager.Instance.GetWindow(WindowID.ID.OperatorPopup)).OnClick_ClearCredits(0);
            Run(1f);
            Assert.Contains("\"Tickets1\": \"0\"", File.ReadAllText("ArcadeTickets"));

            RestartWithBackups();
            // Since the cleared backup shows 0 owed, nothing is fed after the restart.
            Assert.Equal(0, SingleFeederCount());
        }

        [Fact]
        public void Backups_AQuitDuringAPayout_OwesOnlyTheTicketsNotFedBeforeIt()
        {
            SetBoardEnv("KABOOM_TICKET_MS", "200");
            SetBoardEnv("KABOOM_TICKET_STOCK", "5");
            BootWith(i_Backups: true);
            ArcadeManager.Instance.GiveTickets(9, 0, true);
            Run(1f);
            // 200 ms a ticket with a stock of 5 means the feeder has run dry by the end of the
            // sleep, though no frame read its counter after the first second.
            Thread.Sleep(1500); // the feeder pays its 5 tickets while no frame looks

            RestartWithBackups();
            // 9 − 5 = 4: the restart owes only the tickets the feeder had not given out before the
            // quit, counting those fed while no frame looked.
            Assert.Equal(4, SingleFeederCount());
        }

        [Fact]
        public void OperatorMenuClearCredits_ZeroesBothCounters()
        {
            BootWith();
            // Here C adds coins to player one and V to player two, one per press. Neither reaches
            // the price of 4 in this test, so nobody is readied.
            Press(KeyCode.C, 2);
            Press(KeyCode.V, 3);
            Assert.Equal(2, Coins(PlayerID.One));
            Assert.Equal(3, Coins(PlayerID.Two));

            // No frame runs between the clear and the asserts, so the counters must be zero as
            // soon as the call returns.
            OperatorMenu.Instance.ClearCredits();

            Assert.Equal(0, Coins(PlayerID.One));
            Assert.Equal(0, Coins(PlayerID.Two));
        }

        [Fact]
        public void OperatorPopupClearCredits_ZeroesBothCounters_AndUnreadiesThePlayers()
        {
            BootWith();
            // Four and five coins both reach the price of 4, so both players are readied before
            // the popup opens.
            Press(KeyCode.C, 4);
            Press(KeyCode.V, 5);
            Run(0.5f);
            Assert.True(ArcadeManager.Instance.BothPlayerPlaying());
            Press(KeyCode.O);
            OperatorPopup l_Popup = Assert.IsType<OperatorPopup>(WindowManager.Instance.GetWindow(WindowID.ID.OperatorPopup));

            l_Popup.OnClick_ClearCredits(0);
            Run(0.5f);

            Assert.Equal(0, Coins(PlayerID.One));
            Assert.Equal(0, Coins(PlayerID.Two));
            Assert.False(ArcadeManager.Instance.IsPlayerPlaying(PlayerID.One));
            Assert.False(ArcadeManager.Instance.IsPlayerPlaying(PlayerID.Two));
            Assert.False(IsReadyShown(1));
            // After the clear, the credits text is rewritten to 0/4, not only the counter.
            Assert.Contains("[Windows/AttractModeWindow/Menu/Player1/Credits] 0/4", m_Screen.ToString());
        }

        [Theory]
        [InlineData(KaboomManager.KaboomBoard.KaboomAdrioFx)]
        [InlineData(KaboomManager.KaboomBoard.KaboomAdrioFxPlus)]
        [InlineData(KaboomManager.KaboomBoard.KaboomAdrioFxPlusTwoFeeders)]
        [InlineData(KaboomManager.KaboomBoard.KaboomAdrioFxPlusFourFeeders)]
        public void EachBoard_CountsCoins_AndItsLibraryFeedsTheTickets(KaboomManager.KaboomBoard i_Board)
        {
            BootWith(i_Board);
            Press(KeyCode.C, 4);
            Run(0.5f);
            Assert.True(ArcadeManager.Instance.IsPlayerPlaying(PlayerID.One));

            ArcadeManager.Instance.GiveTickets(3, 2, true);
            Run(3f);

            // One feeder pays both players; two feeders or more pay each player from their own.
            bool l_OneFeeder = i_Board == KaboomManager.KaboomBoard.KaboomAdrioFx || i_Board == KaboomManager.KaboomBoard.KaboomAdrioFxPlus;
            ushort[] l_Fed = FeederCounts(i_Board);
            // One feeder pays 3 + 2 = 5. With two or more feeders, player one's feeder gives 3,
            // player two's gives 2, and the last two stay at 0, the two-feeder board included,
            // since it is read through the four-feeder counters.
            Assert.Equal(l_OneFeeder ? new ushort[] { 5 } : new ushort[] { 3, 2, 0, 0 }, l_Fed);
            Assert.False(ArcadeManager.Instance.IsTicketFeederBusy());
            Assert.False(ArcadeManager.Instance.FeederHasError());
            Assert.Empty(UnityHost.LoggedExceptions);
        }
    }
}
