/*
 * Lets a touchpad gesture select the gazed window for moving by driving a small state machine of
 * IWindowInteractionState objects. While running, each touchpad state change is fed to the current
 * state, whose Update returns its successor. Entering WindowSelectedForMoveState puts the touchpad
 * state machine into exclusive mode for this handler and highlights the chosen window; leaving
 * that state ends exclusive mode. The behavior claims the touchpad only while a window is selected
 * for moving, and resize interactor sizes are kept in pixels, recomputed from millimetre settings.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Tobii.Tech.NETCommon.Mathematics;
using Size = System.Windows.Size;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.TouchEmulation;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;
using Tobii.EyeX.Interaction.Settings.Configuration;
using EventMessages = Tobii.EyeX.Common.Interop.EventMessages;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors.WindowInteraction
{
    public class TouchMoveOrResizeWindowBehavior : RunnableBase, IAcquireTouchPad
    {
        /// <summary>
        /// With a margin of 0, the rectangle passed to the highlight display in HighlightWindow
        /// equals the window rectangle.
        /// </summary>
        private const double WindowInteractionMargin = 0d;
        private readonly ThrottledInvoker _mouseMoveThrottle = new ThrottledInvoker(300, null);
        private readonly ThrottledInvoker _windowHighlightThrottle = new ThrottledInvoker(300, null);
        private readonly ThrottledInvoker _delayedDockingModeExit = new ThrottledInvoker(500, null);
        private readonly IMouseManager _mouseManager;
        private readonly ITouchpad _touchpadService;
        private readonly IGazeManager _gazeManager;
        private readonly ITouchPadStateMachine _touchPadStateMachine;
        private readonly User32Facade _user32;
        private readonly IUserSettings _userSettings;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly IHighlightDisplay _highlightDisplay;
        private readonly object _mouseMoveLock = new object();
        private Vector2 _deltaMouseMove = Vector2.Zero;
        /// <summary>
        /// These pixel values are derived from the millimetre settings by
        /// UpdateResizeInteractorSize. They are set on run and again on every tracked-screen bounds
        /// change.
        /// </summary>
        private double _resizeInteractorOffsetX;
        private double _resizeInteractorOffsetY;
        private double _resizeInteractorWidth;
        private double _resizeInteractorHeight;
        private readonly IWindowInteractionStateFactory _windowInteractionStateFactory;
        /// <summary>
        /// Null until OnRun creates the first NoWindowSelectedState. It is written through the
        /// CurrentWindowInteractionState property so that listeners are notified.
        /// </summary>
        private IWindowInteractionState _currentWindowInteractionState;

        public TouchMoveOrResizeWindowBehavior(IMouseManager mouseManager, ITouchpad touchpadService, IGazeManager gazeManager, TouchPadStateMachine touchPadStateMachine,
                                               User32Facade user32, IUserSettings userSettings, IEyeTrackingScreenProvider eyeTrackingScreenProvider, IHighlightDisplay highlightDisplay, 
                                               IWindowInteractionStateFactory windowInteractionStateFactory)
        {
            this._mouseManager = mouseManager;
            this._touchpadService = touchpadService;
            this._gazeManager = gazeManager;
            this._touchPadStateMachine = touchPadStateMachine;
            this._user32 = user32;
            this._userSettings = userSettings;
            this._eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            this._highlightDisplay = highlightDisplay;
            this._windowInteractionStateFactory = windowInteractionStateFactory;
            // Registration happens at construction, before OnRun, so AcquireTouchPad can be
            // queried while the current state is still null, and in that case it reports false.
            touchpadService.RegisterAcquirer(this);
    }

        public event EventHandler AcquireTouchPadChanged = delegate { };

        private IWindowInteractionState CurrentWindowInteractionState
        {
            get { return _currentWindowInteractionState; }
            // Every assignment raises AcquireTouchPadChanged, even when the new state is the same
            // object as the old one.
            set
            {
                _currentWindowInteractionState = value; 
                AcquireTouchPadChanged(this, null);
            } 
        }

        public bool AcquireTouchPad
        {
            get { return CurrentWindowInteractionState is WindowSelectedForMoveState; }
        }

        protected override Task OnRun()
        {
            _touchPadStateMachine.StateChanged += OnStateChanged;
            _eyeTrackingScreenProvider.TrackedScreenBoundsChanged += OnTrackedScreenBoundsChanged;
            // The subscriptions are attached before the initial state is set. OnHalt detaches them
            // but leaves the current state as it is.
            CurrentWindowInteractionState = _windowInteractionStateFactory.Create<NoWindowSelectedState>();

            UpdateResizeInteractorSize();
            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            _touchPadStateMachine.StateChanged -= OnStateChanged;
            _eyeTrackingScreenProvider.TrackedScreenBoundsChanged -= OnTrackedScreenBoundsChanged;
            return Task.CompletedTask;
        }

        private void OnTrackedScreenBoundsChanged(object sender, ScreenBoundsChangedEventArgs e)
        {
            UpdateResizeInteractorSize();
        }

        /// <summary>
        /// Reads the settings and the tracked screen at call time, so later changes to the
        /// millimetre settings take effect only on the next run or screen-bounds change.
        /// </summary>
        private void UpdateResizeInteractorSize()
        {
            var trackedScreen = _eyeTrackingScreenProvider.TrackedScreen;
            _resizeInteractorOffsetX = trackedScreen.XPixelsFromMillimeters(_userSettings.Touchpad.ResizeInteractorOffsetXMm);
            _resizeInteractorOffsetY = trackedScreen.YPixelsFromMillimeters(_userSettings.Touchpad.ResizeInteractorOffsetYMm);
            // Width is converted with the X scale and height with the Y scale, matching the
            // offsets.
            _resizeInteractorWidth = trackedScreen.XPixelsFromMillimeters(_userSettings.Touchpad.ResizeInteractorWidthMm);
            _resizeInteractorHeight = trackedScreen.YPixelsFromMillimeters(_userSettings.Touchpad.ResizeInteractorHeightMm);
        }

        private void OnStateChanged(object sender, TouchPadStateChangedEventArgs e)
        {
            // The current state decides its successor from the event. A NoWindowSelectedState
            // returns itself except on a one-finger hold over a valid window.
            var newWindowInteractionState = CurrentWindowInteractionState.Update(e);
            _windowInteractionStateFactory.Release(CurrentWindowInteractionState);

            var oldWindowInteractionState = _currentWindowInteractionState;
            CurrentWindowInteractionState = newWindowInteractionState;

            if (newWindowInteractionState is WindowSelectedForMoveState)
            {
                // Exclusive mode is tied to this handler and is entered each time a move state is
                // produced.
                _touchPadStateMachine.EnterExclusiveModeFor(OnStateChanged);
                HighlightWindow(((WindowSelectedForMoveState)newWindowInteractionState).SelectedWindow);
                // The same event is also passed to the new move state, so the one-finger hold that
                // selected the window reaches it too.
                CurrentWindowInteractionState.Update(e);
            }
            else if (oldWindowInteractionState is WindowSelectedForMoveState)
            {
                // Exclusive mode is left only on the transition out of a move state, not on every
                // event handled in other states.
                _touchPadStateMachine.ExitExclusiveMode();
            }

            _windowInteractionStateFactory.Release(oldWindowInteractionState);
        }

        private void HighlightWindow(IntPtr selectedWindow)
        {
            // When the window rectangle comes back empty, no highlight is shown.
            Rect windowRect = Tobii.EyeX.Common.Utils.NativeWindowUtils.GetWindowRect(selectedWindow);
            if (windowRect == Rect.Empty)
            {
                return;
            }
            var inflatedWindowRect = new Rect(new Point(windowRect.Left - WindowInteractionMargin, 
                    windowRect.Top - WindowInteractionMargin), new Size(windowRect.Width + WindowInteractionMargin, 
                    windowRect.Height + WindowInteractionMargin));
            _highlightDisplay.Highlight(inflatedWindowRect, null, FocusType.Activation);
        }
    }
}
