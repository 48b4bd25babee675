using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Tech.NETCommon.Hooks;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis;
using Tobii.Tech.NETCommon.Input.Keyboard;
using Tobii.Tech.NETCommon.Input.Threading;
using Tobii.Tech.NETCommon.Timing;
using Xunit;

namespace Tobii.EyeX.Interaction.Modules.JustType.Tests
{
    /// <summary>
    /// While the user types, Just Type shows no hint: typing lasts until the set pause (1000 ms by default) after the
    /// last key. Keys go in
    /// as low-level hook data through the real input engine.
    /// </summary>
    public sealed class TypingTests : IDisposable
    {
        private readonly HeldKeys _heldKeys = new HeldKeys();
        private readonly KeyboardHookDevice _keyboard;
        private readonly InputEngine _engine;
        private readonly VirtualTimerFactory _timers = new VirtualTimerFactory();
        private readonly TypingController _typing;

        public TypingTests()
        {
            _keyboard = new KeyboardHookDevice(new NoThread(), _heldKeys, null);
            _engine = new InputEngine(null, _keyboard, null, null, _heldKeys, new AlwaysIgnoreInjectedKeysStrategy());
            var settings = Settings.Create();
            _typing = new TypingController(_engine, settings, new ThrottledInvoker(_timers));
            _typing.Enable();
        }

        public void Dispose() => _engine.Dispose();

        [Fact]
        public void TypingLastsUntilTheSetPauseAfterTheLastKey()
        {
            Key(VirtualKey.A);
            Assert.True(_typing.IsTyping);

            _timers.VirtualTimeProvider.TickMilliseconds(800);
            Key(VirtualKey.B);
            _timers.VirtualTimeProvider.TickMilliseconds(800);
            Assert.True(_typing.IsTyping);

            _timers.VirtualTimeProvider.TickMilliseconds(300);
            Assert.False(_typing.IsTyping);
        }

        [Fact]
        public void KeysAreNotWatchedWhileDisabled()
        {
            _typing.Disable();
            Key(VirtualKey.A);
            Assert.False(_typing.IsTyping);
        }

        private void Key(VirtualKey key)
        {
            var data = new Win32KeyboardHookStruct { VkCode = (int)key, ScanCode = (int)key, Flags = 0 };
            _keyboard.OnDataReceived(0x0100, data, out _);
        }

        private static class Settings
        {
            private sealed class Providers : ISettingsProvidersFactory
            {
                private readonly ISettingsProvider _store = new InMemorySettingsProvider();
                public ISettingsProvider[] CreatePrioritizedProviders() => new[] { _store };
            }

            public static Tobii.EyeX.Interaction.Foundation.Settings.UserSettings Create() =>
                new Tobii.EyeX.Interaction.Foundation.Settings.UserSettings(new Providers());
        }

        private sealed class HeldKeys : IKeyboardStateReader, IInputRequests
        {
            public HashSet<VirtualKey> Keys { get; } = new HashSet<VirtualKey>();

            public bool IsKeyDown(VirtualKey key) => Keys.Contains(key);

            public bool IsMouseButtonDown(MouseButton button) => Keys.Contains(button.ToVirtualKey());
        }

        /// <summary>
        /// The keyboard hook is never installed here, so no worker thread is needed.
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
