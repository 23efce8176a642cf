// The boot and the game's core services as the start joins them: states, pools, dispatchers, windows, strings.
using System.Collections.Generic;
using DRAVATRO;
using GarleRex;
using UnityEngine;
using Xunit;

namespace DRAVATRO.Tests
{
    /// <summary>
    /// Most tests start from Boot() of GameScene and check the singletons of the managers and the
    /// text gathered in m_Screen. Some also check that UnityHost.LoggedExceptions stayed empty.
    /// </summary>
    public class BootTests : GameScene
    {
        /// <summary>
        /// Writes each callback as name plus ".enter", ".execute" or ".exit" into a list that the
        /// caller shares, so one list shows how the calls of two states interleave.
        /// </summary>
        sealed class RecordingState : GameState
        {
            readonly string m_Name;
            readonly List<string> m_Log;
            public RecordingState(string i_Name, List<string> i_Log) { m_Name = i_Name; m_Log = i_Log; }
            public override void OnEnter() => m_Log.Add(m_Name + ".enter");
            public override void OnExecute() => m_Log.Add(m_Name + ".execute");
            public override void OnExit() => m_Log.Add(m_Name + ".exit");
        }

        /// <summary>
        /// The pool messages are private, so only a call by name can reach them. The test expects
        /// the pool to make both calls, in order.
        /// </summary>
        sealed class PoolMessages : MonoBehaviour
        {
            /// <summary>
            /// Public so that the test can read the order of the calls after the pool is done.
            /// </summary>
            public readonly List<string> m_Log = new List<string>();
            void PoolOnStart() => m_Log.Add("start");
            void PoolOnDestroy() => m_Log.Add("destroy");
        }

        [Fact]
        public void Boot_PreloadsThenShowsTheAttractPromptAlone()
        {
            // Boot is expected to end in the attract state, with the attract window the only
            // window open.
            Boot();
            Assert.IsType<AttractMenuState>(GameplayManager.Instance.CurrentState);
            Assert.Equal(new[] { WindowID.ID.AttractModeWindow }, WindowManager.Instance.GetAllWindowIDs());
            Assert.Contains("[Windows/AttractModeWindow/Menu/CallToAction/LabelInsertCredits] INSERT CREDITS", m_Screen.ToString());
            // The version label is still on the screen text, though the operator popup is not
            // among the open windows.
            Assert.Contains("[Windows/OperatorPopup/Version]", m_Screen.ToString());  // opened once by the preload
            Assert.NotNull(PoolManager.Instance.GetObjectForType("fxPress_Good", true));  // instantiated by the preload
            Assert.NotNull(LEDManager.Instance.transform.Find("EventAnimation-AttractMode"));
            Assert.Empty(UnityHost.LoggedExceptions);
        }

        /// <summary>
        /// This test runs without Boot: it builds the entry scene itself and lets one second of
        /// frames pass.
        /// </summary>
        [Fact]
        public void DownloadScreen_WithNoDownloadNeeded_LoadsTheLauncherSceneThroughTheLoadingWindow()
        {
            Program.CreateEntryScene();
            Run(1f);
            Assert.Contains("SceneManager: loading ApplicationLauncher", m_Screen.ToString());
            // The entry scene is expected to be unloaded by the load of the launcher, and the
            // downloader manager never to have been created.
            Assert.Null(UnityEngine.Object.FindObjectOfType<DownloadScreen>());  // the entry scene went with the load
            Assert.False(GooglePlayDownloaderManager.Exists());
            Assert.IsType<AttractMenuState>(GameplayManager.Instance.CurrentState);
        }

        /// <summary>
        /// Pause is set before the frame runs, yet the log still holds "a.execute". So the
        /// OnExecute of the current state runs while the game is paused, and Time.timeScale stays
        /// at 1.
        /// </summary>
        [Fact]
        public void ChangeState_ExitsBeforeEntering_AndTheStateRunsWhilePaused()
        {
            Boot();
            var l_Log = new List<string>();
            GameState l_Changed = null;
            // The handler keeps only the last state that it is given, which is then checked to be
            // the second state.
            GameplayManager.Instance.GameStateChanged += s => l_Changed = s;
            var l_Second = new RecordingState("b", l_Log);

            GameplayManager.Instance.ChangeState(new RecordingState("a", l_Log));
            GameplayManager.Instance.Pause();
            // This is the only frame of the test, and it is what puts "a.execute" between
            // "a.enter" and "a.exit".
            UnityHost.RunFrame(0.02f);
            GameplayManager.Instance.ChangeState(l_Second);

            Assert.Equal(new[] { "a.enter", "a.execute", "a.exit", "b.enter" }, l_Log);
            Assert.Same(l_Second, l_Changed);
            Assert.True(GameplayManager.Instance.IsPaused);
            Assert.Equal(1f, Time.timeScale);
        }

        /// <summary>
        /// There are three frames, and only the middle one runs while paused. The expected count of
        /// 2 means that the pausable dispatcher skipped that frame alone.
        /// </summary>
        [Fact]
        public void PausableDispatcher_IsSkippedWhileTheGameIsPaused()
        {
            Boot();
            int l_Calls = 0;
            UpdateManager.Instance.RegisterListener(() => l_Calls++, UpdateManager.DispatcherId.GameplayPausable);
            UnityHost.RunFrame(0.02f);
            GameplayManager.Instance.Pause();
            UnityHost.RunFrame(0.02f);
            GameplayManager.Instance.Unpause();
            UnityHost.RunFrame(0.02f);
            Assert.Equal(2, l_Calls);
        }

        /// <summary>
        /// The returned object comes back as the same instance on the next request, active again.
        /// </summary>
        [Fact]
        public void Pool_ReusesAReturnedObjectByName_WithItsMessages()
        {
            Boot();
            GameObject l_First = PoolManager.Instance.GetObjectForType("fxPress_Good");
            // The component is added after the first request, so its log starts with the messages
            // of the return.
            PoolMessages l_Messages = l_First.AddComponent<PoolMessages>();
            PoolManager.Instance.PoolObject(l_First);
            Assert.False(l_First.activeSelf);

            GameObject l_Again = PoolManager.Instance.GetObjectForType("fxPress_Good", true);
            Assert.Same(l_First, l_Again);
            Assert.True(l_Again.activeSelf);
            // PoolOnDestroy comes when the object goes back to the pool, and PoolOnStart comes
            // when the pool hands it out again.
            Assert.Equal(new[] { "destroy", "start" }, l_Messages.m_Log);
            // Each call is expected to give a new list object.
            Assert.NotSame(PoolManager.Instance.GetObjectPoolList(), PoolManager.Instance.GetObjectPoolList());
        }

        /// <summary>
        /// The second request for the error popup opens nothing, so one instance stays open. The
        /// callback of the first request runs.
        /// </summary>
        [Fact]
        public void WindowManager_IdOverloadOpensOnce_OrdersByLayer_AndCallsBack()
        {
            Boot();
            bool l_Called = false;
            WindowManager.Instance.AddWindow(WindowID.ID.ErrorPopup, () => l_Called = true);
            WindowManager.Instance.AddWindow(WindowID.ID.ErrorPopup);
            WindowManager.Instance.AddWindow(WindowID.ID.TutorialPopup);

            Assert.True(l_Called);
            Assert.Single(WindowManager.Instance.GetWindows(WindowID.ID.ErrorPopup));
            // attract (layer 0), tutorial (1), error (2): the higher layer is drawn last, whatever the opening order
            Assert.Equal(new[] { WindowID.ID.AttractModeWindow, WindowID.ID.TutorialPopup, WindowID.ID.ErrorPopup }, WindowManager.Instance.GetAllWindowIDs());
            // The sibling index of the error popup, on layer 2, is expected above that of the
            // tutorial popup, on layer 1.
            Assert.True(WindowManager.Instance.GetWindow(WindowID.ID.ErrorPopup).transform.GetSiblingIndex() > WindowManager.Instance.GetWindow(WindowID.ID.TutorialPopup).transform.GetSiblingIndex());
            // This overload opens a second tutorial popup even while one is open. The popup lands
            // last, on layer 3.
            WindowManager.Instance.AddWindow(WindowID.ID.TutorialPopup, 3);  // the layer given, not the prefab's
            Assert.Equal(new[] { WindowID.ID.AttractModeWindow, WindowID.ID.TutorialPopup, WindowID.ID.ErrorPopup, WindowID.ID.TutorialPopup }, WindowManager.Instance.GetAllWindowIDs());

            // One frame runs after the removal, and only then is the window checked. The tutorial
            // popup must still be open.
            WindowManager.Instance.RemoveWindow(WindowID.ID.ErrorPopup);
            UnityHost.RunFrame(0.02f);
            Assert.Null(WindowManager.Instance.GetWindow(WindowID.ID.ErrorPopup));
            Assert.NotNull(WindowManager.Instance.GetWindow(WindowID.ID.TutorialPopup));
        }

        [Fact]
        public void Strings_FollowTheOperatorLanguage_WithTheirPlaceholder()
        {
            // The same popup is set up once in English and once in French. The 0 fills the
            // placeholder of the message.
            Boot();
            WindowManager.Instance.AddWindow(WindowID.ID.ErrorPopup);
            ErrorPopup l_Popup = (ErrorPopup)WindowManager.Instance.GetWindow(WindowID.ID.ErrorPopup);
            l_Popup.Setup(ArcadeManager.ErrorType.TooManyCredits);
            UnityHost.RunFrame(0.02f);
            Assert.Contains("[Windows/ErrorPopup/Message] CREDITS: 0", m_Screen.ToString());

            OperatorMenu.Instance.Language = LocalizationManager.LANGUAGE_FRENCH;
            // Setup is called again after the change of language, and the French text is checked
            // with no frame in between. French puts a space before the colon.
            l_Popup.Setup(ArcadeManager.ErrorType.TooManyCredits);
            Assert.Contains("[Windows/ErrorPopup/Message] CRÉDITS : 0", m_Screen.ToString());
            // A key that has no string gives the key itself back.
            Assert.Equal("id_Unknown", LocalizationManager.Instance.GetString("id_Unknown"));
        }
    }
}
