/*
 * Builds one analyzer for each device passed in, all writing to one shared InputHistory, and
 * re-raises the history's updates and the mouse's moves as its own events. Enabled registers or
 * unregisters every present device under a lock. Disposal releases the analyzers first, then the
 * history, and unhooks every handler the constructor attached.
 */
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis;
using Tobii.Tech.NETCommon.Input.EventArguments;
using Tobii.Tech.NETCommon.Input.Gamepad;
using Tobii.Tech.NETCommon.Input.Joystick;
using Tobii.Tech.NETCommon.Input.Keyboard;
using Tobii.Tech.NETCommon.Input.Mouse;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine
{
    public class InputEngine : DisposableBase, IInputEngine
    {
        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check.
        /// </summary>
        public event System.EventHandler<MouseMoveEventArgs> NewMouseMove = (e, k) => {};
        public event System.EventHandler<InputHistoryEventArgs> InputHistoryUpdated = (e, k) => {};

        private readonly IMouse			_mouse;
        private readonly IKeyboard		_keyboard;
        private readonly IJoystick		_joystick;
        private readonly IGamepad		_gamepad;
        private readonly InputHistory	_inputHistory;
        
        /// <summary>
        /// Holds only the analyzers for devices that were not null.
        /// </summary>
        private readonly System.Collections.Generic.List<AnalyzerBase> _inputAnalyzers;
        
        private readonly object _lock = new object();
        /// <summary>
        /// Starts false, so no device is registered by this class until Enabled is set to true.
        /// </summary>
        private bool _enabled;

        /// <summary>
        /// Any device may be null; it then gets no analyzer, no registration and no event wiring.
        /// </summary>
        public InputEngine(IMouse mouse, IKeyboard keyboard, IJoystick joystick, IGamepad gamepad, IInputRequests requests, IIgnoreInjectedKeysStrategy ignoreInjectedKeysStrategy)
        {
            _mouse			= mouse;
            _keyboard		= keyboard;
            _joystick		= joystick;
            _gamepad		= gamepad;
            _inputHistory	= new InputHistory();

            _inputAnalyzers = new System.Collections.Generic.List<AnalyzerBase>();
            if (keyboard != null)
            {
                // Only the keyboard and mouse analyzers receive the requests object; the keyboard
                // analyzer also gets the injected-key strategy.
                _inputAnalyzers.Add(new KeyboardAnalyzer(_inputHistory, keyboard, requests, ignoreInjectedKeysStrategy, 350));
            }

            if (mouse != null)
            {
                // Only the mouse's move events are forwarded; other mouse input reaches callers
                // through the history.
                _mouse.MouseMove += MouseMove;
                _inputAnalyzers.Add(new MouseAnalyzer(_inputHistory, mouse, requests, 350));
            }
            if (joystick != null)
            {
                _inputAnalyzers.Add(new JoystickAnalyzer(_inputHistory, joystick));
            }

            if (gamepad != null)
            {
                _inputAnalyzers.Add(new GamepadAnalyzer(_inputHistory, gamepad));
            }

            // Subscribed last, after every analyzer has been given the history.
            _inputHistory.Updated += InputHistoryOnUpdated;
        }

        private void InputHistoryOnUpdated(object sender, System.EventArgs eventArgs)
        {
            // Passes the live history, not a copy.
            InputHistoryUpdated(this, new InputHistoryEventArgs(_inputHistory));
        }

        private void MouseMove(object sender, MouseMoveEventArgs e)
        {
            NewMouseMove(this, e);
        }

        /// <summary>
        /// Analyzers, which were given the history, are disposed before it, then the history and
        /// mouse handlers are removed.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            foreach (var analyzer in _inputAnalyzers)
            {
                analyzer.Dispose();
            }

            _inputHistory.Updated -= InputHistoryOnUpdated;
            _inputHistory.Dispose();

            if (_mouse != null)
            {
                _mouse.MouseMove -= MouseMove;
            }

            base.DisposeManagedResources();
        }

        public void SetRootInputAcquisitionProfile(IInputAcquisitionProfile newRootProfile)
        {
            // Only the keyboard takes the profile; without a keyboard the call does nothing.
            _keyboard?.SetRootInputAcquisitionProfile(newRootProfile);
        }

        public bool Enabled
        {
            // Hack to avoid having to explicitly updated all code parts that is using the keyboard which
            // otherwise will register it after this class have been used to unregister it.
            get
            {
                lock (_lock)
                {
                    return _enabled;
                }
            }
            set
            {
                lock (_lock)
                {
                    // Setting the same value again does nothing, even if a device's registration
                    // changed elsewhere meanwhile.
                    if (_enabled != value)
                    {
                        _enabled = value;

                        if (value)
                        {
                            // Each device is registered only when it is not already, so a device
                            // registered elsewhere is left as it is.
                            if (_keyboard != null && !_keyboard.IsRegistered)
                            {
                                _keyboard.Register();
                            }
                            if (_mouse != null && !_mouse.IsRegistered)
                            {
                                _mouse.Register();
                            }
                            if (_joystick != null && !_joystick.IsRegistered)
                            {
                                _joystick.Register();
                            }
                            if (_gamepad != null && !_gamepad.IsRegistered)
                            {
                                _gamepad.Register();
                            }
                        }
                        else
                        {
                            if (_keyboard != null && _keyboard.IsRegistered)
                            {
                                _keyboard.Unregister();
                            }
                            if (_mouse != null && _mouse.IsRegistered)
                            {
                                _mouse.Unregister();
                            }
                            if (_joystick != null && _joystick.IsRegistered)
                            {
                                _joystick.Unregister();
                            }
                            if (_gamepad != null && _gamepad.IsRegistered)
                            {
                                _gamepad.Unregister();
                            }
                        }
                    }
                }
            }
        }
    }
}
