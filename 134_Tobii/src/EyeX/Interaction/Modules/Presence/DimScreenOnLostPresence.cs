/*
 * Dims the tracked screen with a black topmost window when presence reports the user gone, and
 * lifts the dim when the user returns or touches the mouse or keyboard. OnRun subscribes to
 * IsPresentChanged. An absent report passes DimScreen to _delayedDim with DimScreenDelayMs as the
 * delay and hooks mouse-move and key-down. A present report, any hooked input, or OnHalt calls
 * Reset, which unhooks input and resets _delayedDim. If the dim window is still visible at all,
 * Reset fades it out over 200 ms while a profile-name banner slides up from the screen's bottom
 * edge, fades in, stays and fades out. Both windows and their storyboards are built lazily on the
 * dispatcher and reused, and _lastDimmed decides the wording of the next banner.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Tobii.Tech.NETCommon.Input.EventArguments;
using Tobii.Tech.NETCommon.Input.Keyboard;
using Tobii.Tech.NETCommon.Input.Mouse;
using Tobii.EyeX.Client.Foundation.States;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Presentation;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class DimScreenOnLostPresence : RunnableBase
    {
        private readonly IPresenceManager _presenceManager;
        private readonly Dispatcher _dispatcher;
        private readonly IMouse _mouse;
        private readonly IKeyboard _keyboard;
        private readonly UserSettings _userSettings;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly ProfileNameStateObserver _profileNameStateObserver;
        /// <summary>
        /// _storyboardIn fades the dim window in and _storyboardOut fades it out. Their children
        /// are filled when DimWindow first builds the window, and _storyboardOut's Completed
        /// handler hides the window.
        /// </summary>
        private readonly Storyboard _storyboardIn = new Storyboard();
        private readonly Storyboard _storyboardOut = new Storyboard();
        private readonly Storyboard _profileNameAnimation = new Storyboard();
        private Window _dimWindow;
        private ProfileNameView _profileNameWindow;
        /// <summary>
        /// UTC time of the latest DimScreen. ShowProfileName compares it with the welcome
        /// threshold, and it holds DateTime's default value until the first dim.
        /// </summary>
        private DateTime _lastDimmed;
        /// <summary>
        /// Serializes presence events, so that the dim trigger and the input-hook swap for one
        /// event finish before the next event is handled.
        /// </summary>
        private readonly object _presentChangedLock = new object();
        private readonly ThrottledInvoker _delayedDim = new ThrottledInvoker(300, null);
        /// <summary>
        /// Kept in a field because ShowProfileName sets its To value on every show, after measuring
        /// the banner.
        /// </summary>
        private DoubleAnimation _profileNameInTopAnimation;

        public DimScreenOnLostPresence(IPresenceManager presenceManager, Dispatcher dispatcher, IMouse mouse, IKeyboard keyboard,
            UserSettings userSettings, IEyeTrackingScreenProvider eyeTrackingScreenProvider, ProfileNameStateObserver profileNameStateObserver)
        {
            _presenceManager = presenceManager;
            _dispatcher = dispatcher;
            _mouse = mouse;
            _keyboard = keyboard;
            _userSettings = userSettings;
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _profileNameStateObserver = profileNameStateObserver;
            // Subscribed once here rather than in DimWindow, because _storyboardOut itself is
            // never replaced; only its children are.
            _storyboardOut.Completed += OnStoryboardOutCompleted;
        }

        private OverlayWindow ProfileNameWindow
        {
            get
            {
                // Built on first use through the dispatcher so the window belongs to the
                // dispatcher's thread; later calls return the same instance.
                if (_profileNameWindow == null)
                {
                    _dispatcher.Invoke(() =>
                    {
                        _profileNameWindow = new ProfileNameView(_eyeTrackingScreenProvider);
                        _profileNameWindow.Opacity = 0;
                        _profileNameAnimation.Children.Clear();

                        var fadeInAnimation = new DoubleAnimation(1, TimeSpan.FromMilliseconds(_userSettings.Presence.DimScreenProfileNameFadeInTimeMs));
                        _profileNameAnimation.Children.Add(fadeInAnimation);
                        Storyboard.SetTarget(fadeInAnimation, _profileNameWindow);
                        Storyboard.SetTargetProperty(fadeInAnimation, new PropertyPath(UIElement.OpacityProperty));

                        _profileNameInTopAnimation = new DoubleAnimation(1, TimeSpan.FromMilliseconds(_userSettings.Presence.DimScreenProfileNameFadeInTimeMs));
                        _profileNameInTopAnimation.EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseOut };
                        _profileNameAnimation.Children.Add(_profileNameInTopAnimation);
                        Storyboard.SetTarget(_profileNameInTopAnimation, _profileNameWindow);
                        Storyboard.SetTargetProperty(_profileNameInTopAnimation, new PropertyPath(Window.TopProperty));

                        // Fade-out waits for fade-in plus stay time. For example, a fade-in of 500
                        // ms and a stay of 2000 ms start it at 2500 ms, so the banner is fully
                        // opaque for 2 s.
                        var fadeOutAnimation = new DoubleAnimation(0, TimeSpan.FromMilliseconds(_userSettings.Presence.DimScreenProfileNameFadeOutTimeMs))
                        {
                            BeginTime = TimeSpan.FromMilliseconds(_userSettings.Presence.DimScreenProfileNameStayTimeMs + _userSettings.Presence.DimScreenProfileNameFadeInTimeMs)
                        };
                        _profileNameAnimation.Children.Add(fadeOutAnimation);
                        Storyboard.SetTarget(fadeOutAnimation, _profileNameWindow);
                        Storyboard.SetTargetProperty(fadeOutAnimation, new PropertyPath(UIElement.OpacityProperty));
                        // Attached only in this one-time block. Completed fires after the last
                        // child (the fade-out) ends, and the handler hides the banner and stops
                        // the storyboard, so Opacity returns to its base value of 0.
                        _profileNameAnimation.Completed += OnProfileNameFadeOutCompleted; 
                    });
                }

                return _profileNameWindow;
            }
        }

        private Window DimWindow
        {
            get
            {
                if (_dimWindow == null)
                {
                    _dispatcher.Invoke(() =>
                    {
                        // Black borderless topmost window with transparency allowed, so its
                        // Opacity makes it a translucent shade over the screen; the cursor is
                        // hidden while over it.
                        _dimWindow = new Window
                        {
                            Background = Brushes.Black,
                            Opacity = 0,
                            WindowStyle = WindowStyle.None,
                            AllowsTransparency = true,
                            Title = "Dim screen window",
                            ShowInTaskbar = false,
                            Topmost = true,
                            Cursor = Cursors.None
                        };

                        // Closing is cancelled and turned into Hide, because a closed WPF window
                        // cannot be shown again and the cached _dimWindow would become unusable.
                        _dimWindow.Closing += (sender, args) =>
                        {
                            args.Cancel = true;
                            _dimWindow.Hide();
                        };

                        _dimWindow.Loaded += (s, e) =>
                        {
                            _dimWindow.SetTopmostStatus();
                        };

                        _storyboardIn.Children.Clear();
                        // Fades to 0.90 opacity, not fully black, over DimScreenFadeInTimeMs.
                        var animationIn = new DoubleAnimation(0.90, TimeSpan.FromMilliseconds(_userSettings.Presence.DimScreenFadeInTimeMs));
                        _storyboardIn.Children.Add(animationIn);
                        Storyboard.SetTarget(animationIn, _dimWindow);
                        Storyboard.SetTargetProperty(animationIn, new PropertyPath(UIElement.OpacityProperty));

                        _storyboardOut.Children.Clear();
                        // Fade-out has a fixed 200 ms duration, unlike the configured fade-in.
                        var animationOut = new DoubleAnimation(0, TimeSpan.FromMilliseconds(200));
                        _storyboardOut.Children.Add(animationOut);
                        Storyboard.SetTarget(animationOut, _dimWindow);
                        Storyboard.SetTargetProperty(animationOut, new PropertyPath(UIElement.OpacityProperty));
                    });
                }

                return _dimWindow;
            }
        }

        protected override void OnRun()
        {
            _presenceManager.IsPresentChanged += OnIsPresentChanged;
        }

        protected override void OnHalt()
        {
            _presenceManager.IsPresentChanged -= OnIsPresentChanged;
            // Going through Reset also fades out a screen that is dimmed at halt time.
            Reset();
        }

        private void OnStoryboardOutCompleted(object sender, EventArgs e)
        {
            if (_dimWindow != null)
            {
                _dimWindow.Hide();
            }
        }

        private void OnProfileNameFadeOutCompleted(object sender, EventArgs e)
        {
            _profileNameWindow.Hide();
            _profileNameAnimation.Stop();
        }

        private void OnIsPresentChanged(object sender, UserPresentEventArgs userPresentEventArgs)
        {
            lock (_presentChangedLock)
            {
                // A null IsPresent matches neither branch, so any pending dim and any input hooks
                // stay as they are.
                if (userPresentEventArgs.IsPresent != null && userPresentEventArgs.IsPresent.Value)
                {
                    Reset();
                }
                else if (userPresentEventArgs.IsPresent != null && !userPresentEventArgs.IsPresent.Value)
                {
                    // The handlers are removed before they are added, so repeated absent reports
                    // leave exactly one subscription of each.
                    _delayedDim.Trigger(DimScreen, delayMS: _userSettings.Presence.DimScreenDelayMs);
                    _mouse.MouseMove -= OnMouseMove;
                    _keyboard.KeyDown -= OnKeyDown;
                    _mouse.MouseMove += OnMouseMove;
                    _keyboard.KeyDown += OnKeyDown;
                }
            }
        }
        private void DimScreen()
        {
            _dispatcher.Invoke(() =>
            {
                var dimWindow = DimWindow;

                // The window is shown at zero size and starts its fade from opacity 0; only then
                // is it moved and sized to the tracked screen's device bounds.
                dimWindow.Width = 0;
                dimWindow.Height = 0;
                dimWindow.Show();
                _storyboardIn.Begin();

                var screenBounds = _eyeTrackingScreenProvider.TrackedScreen.DeviceBoundsDiu;
                
                dimWindow.Top = screenBounds.Top;
                dimWindow.Left = screenBounds.Left;
                dimWindow.Width = screenBounds.Width;
                dimWindow.Height = screenBounds.Height;
                
                _lastDimmed = DateTime.UtcNow;
            });
        }
        private void Reset()
        {
            // Input hooks are dropped first, so only the first move or key press after a dim
            // reaches Reset.
            _mouse.MouseMove -= OnMouseMove;
            _keyboard.KeyDown -= OnKeyDown;

            // Drops a dim that has been requested but has not yet run.
            _delayedDim.Reset();

            _dispatcher.Invoke(() =>
            {
                // Reading DimWindow builds the window on the first Reset; it then has opacity 0
                // and takes the Hide branch. Any opacity above 0, including a fade-in still
                // running, counts as dimmed and gets the fade-out plus the profile banner.
                if (DimWindow.Opacity > 0)
                {
                    // Show and animate profile name
                    ShowProfileName();

                    // Animate screen
                    _storyboardOut.Begin();

                    // Animate profile name
                    _profileNameAnimation.Begin();
                }
                else
                {
                    DimWindow.Hide();
                }
            });
        }

        private void ShowProfileName()
        {
            // Reading the property builds the banner and its storyboard on first use, which also
            // creates the _profileNameInTopAnimation used below.
            var profileNameWindow = ProfileNameWindow;
            // The profile name is encoded with the system default code page, and those bytes are
            // decoded as UTF-8 before display.
            var callibanMicroProfileName = Encoding.UTF8.GetString(Encoding.Default.GetBytes(_profileNameStateObserver.ProfileName));
            // The "Welcome back" line is prefixed only when IsUtcOlderThanS reports the last dim
            // as older than DimScreenProfileNameWelcomeThresholdTimeS seconds.
            _profileNameWindow.ProfileName.Text = _lastDimmed.IsUtcOlderThanS(_userSettings.Presence.DimScreenProfileNameWelcomeThresholdTimeS)
                ? "Welcome back" + Environment.NewLine + callibanMicroProfileName
                : callibanMicroProfileName;

            var screenBounds = _eyeTrackingScreenProvider.TrackedScreen.DeviceBoundsDiu;

            profileNameWindow.Left = screenBounds.Left;
            profileNameWindow.Width = screenBounds.Width;
            // Width is set, layout is updated and the window is shown before ActualHeight is read,
            // so the height reflects the new text and width.
            profileNameWindow.UpdateLayout();
            profileNameWindow.Show();

            // Setup animation with correct from-> to- value
            var top = (int)(screenBounds.Top + screenBounds.Height - profileNameWindow.ActualHeight);
            // top puts the banner's bottom edge on the screen's bottom edge. For example, screen
            // Top 0, Height 1080 and banner height 100 give top 980, so the banner starts at 975
            // and slides up to 955 over the fade-in time.
            profileNameWindow.Top = top - 5; // "-5" is to make sure we always won't see border of the screen
            _profileNameInTopAnimation.To = top - 25;
        }

        /// <summary>
        /// Key-down and mouse-move are hooked only after an absent report and until Reset, so any
        /// input then ends the dim.
        /// </summary>
        private void OnKeyDown(object sender, Tobii.Common.Input.EventArguments.KeyEventArgs e)
        {
            Reset();
        }

        private void OnMouseMove(object sender, MouseMoveEventArgs e)
        {
            Reset();
        }
    }
}
