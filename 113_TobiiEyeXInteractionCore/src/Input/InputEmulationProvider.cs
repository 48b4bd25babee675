/*
 * Builds and holds one emulator each for touch, touch injection, mouse and keyboard, and exposes
 * each through a read-only property. The mouse emulator comes from the caller; the other three are
 * created here. `Dispose` releases the injection runner, and also the mouse emulator when that
 * object implements `IDisposable`.
 */
using System;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.TouchEmulation;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Input.Injection;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Core.Input
{
    public sealed class InputEmulationProvider: IInputEmulationProvider
    {
        /// <summary>
        /// A single constant is given both to the touch emulator and to the injection runner, so
        /// their feedback setting cannot drift apart.
        /// </summary>
        private const bool ShowTouchInjectionFeedback = false;

        private readonly TouchEmulator _touchEmulator;
        private readonly IMouseEmulator _mouseEmulator;
        private readonly ITouchInjectionRunner _injectionRunner;
        private readonly IInputInjector _keyboardEmulator;

        public InputEmulationProvider(MouseCursorConcealer mouseCursorConcealer, IMouseEmulator mouseEmulator) {
            _touchEmulator = new TouchEmulator(mouseCursorConcealer) {
                ShowFeedback = ShowTouchInjectionFeedback
            };

            _mouseEmulator = mouseEmulator;

            _injectionRunner = new TouchInjectionRunner(ShowTouchInjectionFeedback);

            // The keyboard injector sends input through a new `User32` instance that this provider
            // creates itself.
            _keyboardEmulator =  new InputInjector(new User32());
        }

        public TouchEmulator Touch => _touchEmulator;

        public ITouchInjectionRunner TouchInjectionRunner => _injectionRunner;

        public IMouseEmulator Mouse => _mouseEmulator;

        public IInputInjector Keyboard => _keyboardEmulator;

        public void Dispose()
        {
            if (_injectionRunner != null)
            {
                _injectionRunner.Dispose();
            }

            (_mouseEmulator as IDisposable)?.Dispose();
        }
    }
}
