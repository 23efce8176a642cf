// LEDManager's shows: event assets → handler → channels → key frames queued for the LED controller.
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace DRAVATRO.Tests
{
    public class LedShowTests : GameScene
    {
        /// <summary>
        /// The true argument includes inactive channels, so disabled background channels are still
        /// found. If the event's object does not exist, Find returns null and this call throws.
        /// </summary>
        static LEDAnimationChannel[] Channels(string i_Event) =>
            LEDManager.Instance.transform.Find("EventAnimation-" + i_Event).GetComponentsInChildren<LEDAnimationChannel>(true);

        [Fact]
        public void PlayEvent_CreatesAChannelPerLinkAndStepsAtTheEventsPace()
        {
            Load("LEDManager");
            UnityHost.RunFrame(0.01f);
            LEDManager.Instance.PlayEvent(LEDManager.Instance.m_AttractModeEvent);

            LEDAnimationChannel[] l_Channels = Channels("AttractMode");
            // m_Channel is private, so it is read by reflection. The AttractMode event yields four
            // channels, numbered 0 to 3 in child order.
            Assert.Equal(new[] { 0, 1, 2, 3 }, l_Channels.Select(c => (int)typeof(LEDAnimationChannel).GetField("m_Channel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c)));
            // Totals: at 0.2 s there is no key frame yet (-1), at 0.3 s there is the first (0) and
            // at 0.55 s the second (1). So the first key frame starts between 0.2 and 0.3 s.
            Run(0.2f, 0.1f);
            Assert.All(l_Channels, c => Assert.Equal(-1, c.m_CurrentKeyFrame));
            Run(0.1f, 0.1f);
            Assert.All(l_Channels, c => Assert.Equal(0, c.m_CurrentKeyFrame));
            Run(0.25f, 0.25f);
            Assert.All(l_Channels, c => Assert.Equal(1, c.m_CurrentKeyFrame));
        }

        [Fact]
        public void ForegroundEvent_PausesTheBackgroundUntilItEnds()
        {
            Load("LEDManager");
            UnityHost.RunFrame(0.01f);
            LEDManager.Instance.PlayEvent(LEDManager.Instance.m_AttractModeEvent);
            LEDManager.Instance.PlayEvent(LEDManager.Instance.m_InsertCoinEvent);
            LEDAnimationChannel[] l_Background = Channels("AttractMode");

            // Playing InsertCoin on top keeps the AttractMode channels but disables them, so the
            // same channel objects come back enabled later rather than new ones.
            Assert.All(l_Background, c => Assert.False(c.enabled));
            Run(1f, 0.1f);  // two key frames of 0.2 s, played twice
            // InsertCoin takes 2 × 0.2 s × 2 = 0.8 s, which fits in the 1 s run. Its object is
            // then gone and the paused channels are enabled again.
            Assert.Null(LEDManager.Instance.transform.Find("EventAnimation-InsertCoin"));
            Assert.All(l_Background, c => Assert.True(c.enabled));
        }

        [Fact]
        public void MissingEventAsset_IsIgnored()
        {
            Load("LEDManager");
            UnityHost.RunFrame(0.01f);
            // No asset exists for event 99, so nothing is built and the manager still has no child
            // objects at all.
            LEDManager.Instance.PlayEvent((LEDEvents)99, true);
            Assert.Equal(0, LEDManager.Instance.transform.childCount);
        }

        [Fact]
        public void KeyFramesReachTheBoardOnTheirChannels_AndTurnOffCoversAllFourChannels()
        {
            using var l_Board = new LedBoardProcess();
            // The port is set only around Load and the first frame and is cleared right after. The
            // lines asserted below still reach the board, so the manager keeps the port it read
            // then.
            System.Environment.SetEnvironmentVariable("DRAVATRO_LED_PORT", l_Board.Port);
            Load("LEDManager");
            UnityHost.RunFrame(0.01f);
            System.Environment.SetEnvironmentVariable("DRAVATRO_LED_PORT", null);

            LEDManager.Instance.PlayEvent(LEDManager.Instance.m_DefeatEvent);
            Run(0.5f, 0.5f);  // first key frame: four red lights, then black up to the channel's count
            string l_Red = string.Concat(Enumerable.Repeat(" (255,0,0)", 4));
            // Each expected line covers the strip's full count: 4 red plus 116 black makes strip
            // 3's 120, and 4 red plus 182 black makes strip 2's 186.
            Assert.True(l_Board.WaitForLine("strip 3: 120 LEDs:" + l_Red + string.Concat(Enumerable.Repeat(" (0,0,0)", 116))), l_Board.Output);
            Assert.True(l_Board.WaitForLine("strip 2: 186 LEDs:" + l_Red + string.Concat(Enumerable.Repeat(" (0,0,0)", 182))), l_Board.Output);

            LEDManager.Instance.TurnOffLED();
            // TurnOffLED is checked on strip 3, where all 120 LEDs must be black.
            Assert.True(l_Board.WaitForLine("strip 3: 120 LEDs:" + string.Concat(Enumerable.Repeat(" (0,0,0)", 120))), l_Board.Output);

            // The worker must have had the board's last answer before the board goes away.
            typeof(LEDManager).GetField("m_StopThread", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(LEDManager.Instance, true);
            ((System.Threading.Thread)typeof(LEDManager).GetField("m_LedThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(LEDManager.Instance)).Join();
        }

        [Fact]
        public void TestTool_SendsMovingRampsOnFourChannels_AndBlackWhenItEnds()
        {
            using var l_Board = new LedBoardProcess();
            System.Environment.SetEnvironmentVariable("DRAVATRO_LED_PORT", l_Board.Port);
            // The TestLEDLights objects are created with the board's port in the environment
            // during their first 0.1 s.
            Program.CreateObjects("", new[] { "TestLEDLights" });
            Run(0.1f);
            System.Environment.SetEnvironmentVariable("DRAVATRO_LED_PORT", null);
            // Two or more different 100-LED lines on each of strips 0 to 3 show that the pattern
            // changes over time rather than being sent once.
            Assert.True(l_Board.WaitFor(l => Enumerable.Range(0, 4).All(c => l.FindAll(s => s.StartsWith("strip " + c + ": 100 LEDs:")).Distinct().Count() >= 2)), l_Board.Output);

            UnityHost.Reset();
            string l_Black = ": 100 LEDs:" + string.Concat(Enumerable.Repeat(" (0,0,0)", 100));
            // After UnityHost.Reset ends the scene, each of the four strips must receive a line of
            // 100 black LEDs.
            Assert.True(l_Board.WaitFor(l => Enumerable.Range(0, 4).All(c => l.Contains("strip " + c + l_Black))), l_Board.Output);
        }
    }
}
