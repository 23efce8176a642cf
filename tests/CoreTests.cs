// The game's infrastructure: the state machine the boss runs on and the update dispatchers.
using System.Collections.Generic;
using GarleRex;
using Xunit;

namespace DRAVATRO.Tests
{
    /// <summary>
    /// Deriving from GameScene gives each test a reset host and its own work folder, even though
    /// none of them boots a scene.
    /// </summary>
    public class CoreTests : GameScene
    {
        /// <summary>
        /// SetState(1) unloads 0, then runs state 1's load callbacks in the order they were added.
        /// The first logs load1, and the second calls SetState(2) from inside the load, which
        /// unloads 1 and loads 2. The nested switch stands, with 2 as the current state and 1 as
        /// the previous.
        /// </summary>
        [Fact]
        public void StateMachine_UnloadsBeforeLoading_AndANestedSetStateStands()
        {
            var l_Log = new List<string>();
            var l_Machine = new StateMachine();
            for (int i = 0; i < 3; i++)
            {
                int l_State = i;
                l_Machine.AddCallback(i, StateMachine.CallbackType.LOAD, () => l_Log.Add("load" + l_State));
                l_Machine.AddCallback(i, StateMachine.CallbackType.UNLOAD, () => l_Log.Add("unload" + l_State));
            }
            l_Machine.AddCallback(1, StateMachine.CallbackType.LOAD, () => l_Machine.SetState(2));

            l_Machine.SetState(0);
            l_Machine.SetState(1);

            Assert.Equal(new[] { "load0", "unload0", "load1", "unload1", "load2" }, l_Log);
            Assert.Equal(2, l_Machine.CurrentState);
            Assert.Equal(1, l_Machine.PreviousState);
        }

        /// <summary>
        /// Repeating the current state runs no callbacks. ForceSetState runs the load again and
        /// records the state as its own previous state.
        /// </summary>
        [Fact]
        public void StateMachine_SetStateToTheCurrentStateDoesNothing_ForceSetStateReenters()
        {
            int l_Loads = 0;
            var l_Machine = new StateMachine();
            l_Machine.AddCallback(0, StateMachine.CallbackType.LOAD, () => l_Loads++);
            l_Machine.SetState(0);
            l_Machine.SetState(0);
            Assert.Equal(1, l_Loads);
            l_Machine.ForceSetState(0);
            Assert.Equal(2, l_Loads);
            Assert.Equal(0, l_Machine.PreviousState);
        }

        /// <summary>
        /// In the first frame, "first" unregisters "second" before it is reached, so it is not
        /// called, and the "third" it registers waits for the next frame. In the second frame,
        /// "first" runs again, then "third" once.
        /// </summary>
        [Fact]
        public void UpdateManager_AListenerRemovedDuringDispatchIsNotCalled_OneAddedRunsNextFrame()
        {
            var l_Log = new List<string>();
            System.Action l_Second = () => l_Log.Add("second");
            System.Action l_Third = () => l_Log.Add("third");
            UpdateManager.Instance.RegisterListener(() =>
            {
                l_Log.Add("first");
                UpdateManager.Instance.UnregisterListener(l_Second);
                UpdateManager.Instance.RegisterListener(l_Third);
            });
            UpdateManager.Instance.RegisterListener(l_Second);

            UnityEngine.UnityHost.RunFrame(0.02f);
            Assert.Equal(new[] { "first" }, l_Log);
            UnityEngine.UnityHost.RunFrame(0.02f);
            Assert.Equal(new[] { "first", "first", "third" }, l_Log);
        }
    }
}
