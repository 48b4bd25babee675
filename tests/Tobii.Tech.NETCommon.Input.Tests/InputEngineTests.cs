using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using Tobii.Tech.NETCommon.Hooks;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Acquisition;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Behaviours;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Controllers;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.TIL.Items;
using Tobii.Tech.NETCommon.Input.Keyboard;
using Tobii.Tech.NETCommon.Input.Threading;
using Xunit;

namespace Tobii.Tech.NETCommon.Input.Tests
{
    /// <summary>
    /// Key events go in as low-level hook data through the keyboard hook device, as Windows would
    /// deliver them, and through the input engine to triggers and behaviours.
    /// </summary>
    public sealed class InputEngineTests : IDisposable
    {
        private readonly HeldKeys _heldKeys = new HeldKeys();
        private readonly KeyboardHookDevice _keyboard;
        private readonly InputEngine _engine;

        public InputEngineTests()
        {
            _keyboard = new KeyboardHookDevice(new NoThread(), _heldKeys, null);
            _engine = new InputEngine(null, _keyboard, null, null, _heldKeys, new AlwaysIgnoreInjectedKeysStrategy());
        }

        public void Dispose()
        {
            _engine.Dispose();
        }

        [Fact]
        public void HeldKeyStartsTheHoldBehaviourAndItsReleaseCompletesIt()
        {
            var behaviour = AddBehaviour(new HoldBehaviourControllerFactory().CreateHoldBehaviourControllerSettings(
                new CompositeVirtualKey(VirtualKey.F8), new CompositeVirtualKey(VirtualKey.Escape)));

            Key(VirtualKey.F8, ButtonState.Down);
            Assert.True(behaviour.IsActive);

            // Windows repeats the down event while the key is held.
            Key(VirtualKey.F8, ButtonState.Down);
            Assert.True(behaviour.IsActive);

            Key(VirtualKey.F8, ButtonState.Up);
            Assert.False(behaviour.IsActive);
        }

        [Fact]
        public void ShortPressAfterACancelledToggleTogglesTheBehaviourOnAgain()
        {
            var behaviour = AddBehaviour(new HoldToggleBehaviourControllerFactory().CreateHoldToggleBehaviourControllerSettings(
                new CompositeVirtualKey(VirtualKey.F8), new CompositeVirtualKey(VirtualKey.Escape), TimeSpan.FromSeconds(1)));

            Key(VirtualKey.F8, ButtonState.Down);
            Key(VirtualKey.F8, ButtonState.Up);
            Assert.True(behaviour.IsActive);

            Key(VirtualKey.Escape, ButtonState.Down);
            Key(VirtualKey.Escape, ButtonState.Up);
            Assert.False(behaviour.IsActive);

            Key(VirtualKey.F8, ButtonState.Down);
            Key(VirtualKey.F8, ButtonState.Up);
            Assert.True(behaviour.IsActive);
        }

        [Fact]
        public void SequenceTriggerFiresOnlyOnTheWholeSequence()
        {
            var sequence = new SequenceTrigger(new List<InputTriggerBase>
            {
                new VirtualKeyTrigger(new CompositeVirtualKey(VirtualKey.A), ButtonState.Down),
                new VirtualKeyTrigger(new CompositeVirtualKey(VirtualKey.B), ButtonState.Down),
            });
            var behaviour = AddBehaviour(new ToggleBehaviourControllerFactory().CreateToggleBehaviourControllerSettings(
                new List<InputTriggerBase> { sequence }));

            // A released before B breaks the sequence.
            Key(VirtualKey.A, ButtonState.Down);
            Key(VirtualKey.A, ButtonState.Up);
            Key(VirtualKey.B, ButtonState.Down);
            Key(VirtualKey.B, ButtonState.Up);
            Assert.False(behaviour.IsActive);

            Key(VirtualKey.A, ButtonState.Down);
            Key(VirtualKey.B, ButtonState.Down);
            Assert.True(behaviour.IsActive);
        }

        [Fact]
        public void KeyAcquiredByAnActiveBehaviourIsSwallowed()
        {
            var behaviour = AddBehaviour(new HoldBehaviourControllerFactory().CreateHoldBehaviourControllerSettings(
                new CompositeVirtualKey(VirtualKey.F8), new CompositeVirtualKey(VirtualKey.Escape)));

            Assert.Equal(0, Key(VirtualKey.Escape, ButtonState.Down));
            Key(VirtualKey.Escape, ButtonState.Up);

            Key(VirtualKey.F8, ButtonState.Down);
            Assert.Equal(0, Key(VirtualKey.X, ButtonState.Down));

            // The cancel key is swallowed, and still seen by the engine: it cancels the behaviour.
            Assert.Equal(1, Key(VirtualKey.Escape, ButtonState.Down));
            Assert.False(behaviour.IsActive);
        }

        [Fact]
        public void ShortcutIsSwallowedAndTriggeredOnlyWithItsModifiers()
        {
            var trigger = new ShortcutData("CTRL+K").CreateTrigger(ButtonState.Down);
            var profile = new InputAcquisitionProfile(null, null);
            profile.AcquireKeyFrom(trigger);
            _engine.SetRootInputAcquisitionProfile(profile);
            var fired = 0;
            _engine.InputHistoryUpdated += (s, e) => fired += trigger.Update(e.History) ? 1 : 0;

            Assert.Equal(0, Key(VirtualKey.K, ButtonState.Down));
            Key(VirtualKey.K, ButtonState.Up);
            Assert.Equal(0, fired);

            _heldKeys.Keys.Add(VirtualKey.CTRL);
            _heldKeys.Keys.Add(VirtualKey.LEFT_CTRL);
            Assert.Equal(1, Key(VirtualKey.K, ButtonState.Down));
            Assert.Equal(1, fired);
        }

        [Fact]
        public void PatternWaitingOnItsFinalDelayTriggersOnceTheDelayHasPassed()
        {
            var pattern = new TilPattern(new List<TilItem> { new KeyboardItem(new CompositeVirtualKey(VirtualKey.F8), ButtonState.Down) })
            {
                RequiredFinalDelayTimeToMatch = TimeSpan.FromMilliseconds(100)
            };
            var trigger = new TilTrigger(new List<TilPattern> { pattern });
            _engine.SetRootInputAcquisitionProfile(new InputAcquisitionProfile(null, null));
            var fired = 0;
            _engine.InputHistoryUpdated += (s, e) => { if (trigger.Update(e.History)) Interlocked.Increment(ref fired); };

            Key(VirtualKey.F8, ButtonState.Down);
            Assert.Equal(0, fired);

            Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref fired) > 0, TimeSpan.FromSeconds(3)));
        }

        private StatefulBehaviourBase AddBehaviour(BehaviourControllerSettingsBase settings)
        {
            var behaviour = new Behaviour(new BehaviourData(new List<BehaviourControllerSettingsBase> { settings }, null));
            var manager = new BehaviourManager(new List<IBehaviour> { behaviour });
            _engine.InputHistoryUpdated += (s, e) => manager.Update(e.History);
            _engine.SetRootInputAcquisitionProfile(behaviour.InputAcquisitionProfile);
            return behaviour;
        }

        /// <summary>
        /// Feeds one key event to the hook device; returns 1 when the event is swallowed.
        /// </summary>
        private int Key(VirtualKey key, ButtonState state)
        {
            var data = new Win32KeyboardHookStruct { VkCode = (int)key, ScanCode = (int)key, Flags = state == ButtonState.Up ? 0x80 : 0 };
            _keyboard.OnDataReceived(state == ButtonState.Up ? 0x0101 : 0x0100, data, out var result);
            return result;
        }

        private sealed class Behaviour : StatefulBehaviourBase
        {
            public Behaviour(BehaviourData data) : base(data, new BehaviourControllerFactory())
            {
            }
        }

        private sealed class HeldKeys : IKeyboardStateReader, IInputRequests
        {
            public HashSet<VirtualKey> Keys { get; } = new HashSet<VirtualKey>();

            public bool IsKeyDown(VirtualKey key) => Keys.Contains(key);

            public bool IsMouseButtonDown(MouseButton button) => Keys.Contains(button.ToVirtualKey());
        }

        /// <summary>
        /// The hook is never installed here, so no worker thread is needed.
        /// </summary>
        private sealed class NoThread : IDispatcherWorkerThread
        {
            public Dispatcher Dispatcher => null;

            public void Invoke(Action action) => throw new NotSupportedException();

            public void InvokeAsync(Action action) => throw new NotSupportedException();

            public void Dispose()
            {
            }
        }
    }
}
