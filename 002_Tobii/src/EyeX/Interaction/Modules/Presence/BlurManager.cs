/*
 * Keeps one full-screen blur window per display and blurs or unblurs all of them for two
 * independent requesters, privacy and peeker, with every change made under one lock. The screens
 * stay blurred while either request is active: the first request calls BlurInternal and the last
 * one withdrawn calls UnblurInternal, and each of these records a statistic and raises
 * BlurChanged. The tracked display gets the peeker window, which also shows face data and the
 * presence map, and every other display gets a plain blur window. A shared view model holds the
 * popup status, which blur and alert requests move between snooze and wrong-person states for
 * either source. Display changes rebuild the window list on the dispatcher, reusing existing
 * windows where it can.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Tobii.EyeX.Interaction.Foundation.Extensions;
using Tobii.EyeX.Interaction.Foundation.ExperienceAppCommunication.Notifications;
using Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    /// <summary>
    /// One instance serves both interfaces, so the privacy and peeker flags below can decide
    /// together when the shared windows really change state.
    /// </summary>
    public class BlurManager : IPrivacyBlurManager, IPeekerBlurManager
    {
        /// <summary>
        /// Raised from BlurInternal and UnblurInternal while _lock is held, so handlers run inside
        /// the caller's lock.
        /// </summary>
        public event EventHandler<BlurChangeEventArgs> BlurChanged;

        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly IRecordStatistics _statisticsRecorder;
        private readonly PeekerWindowViewModel _peekerViewModel;
        private readonly IBlurScreenFactory _blurScreenFactory;
        private readonly IPeekerScreenFactory _peekerScreenFactory;
        private readonly INotificationLauncher _notificationLauncher;
        private readonly IFaceIdFeature _faceIdFeature;
        /// <summary>
        /// Session timer: each blur or unblur starts a new session, and the TimeSpan it returns is
        /// recorded and sent with BlurChanged.
        /// </summary>
        private readonly SessionDuration _sessionDuration;
        private readonly IPowerSettingsWatcher _powerSettingsWatcher;

        /// <summary>
        /// Guards the window list, the peeker window, all flags, the face data and the view model
        /// status; taken by every public entry point.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Holds one window per screen in screen order, the peeker window included, so a blur or
        /// unblur reaches every display; null after Dispose.
        /// </summary>
        private List<IBlurScreen> _blurWindows = new List<IBlurScreen>();
        /// <summary>
        /// Created lazily for the tracked screen and kept across display changes until no screen is
        /// tracked.
        /// </summary>
        private IPeekerScreen _peekerWindow;
        /// <summary>
        /// Presence map, face detection and face data are stored here so a newly created peeker
        /// window can be given the current values.
        /// </summary>
        private bool _isPeekerPresenceMapOn;
        private bool _isPeekerDetectionEnabled;
        /// <summary>
        /// Two flags instead of one let each requester withdraw without unblurring the other's
        /// screens; see IsBlurred.
        /// </summary>
        private bool _isPrivacyBlurred;
        private bool _isPeekerBlurred;
        private bool _isDisposed;
        private FaceData[] _faceData;

        public BlurManager(
            IEyeTrackingScreenProvider eyeTrackingScreenProvider,
            IUserSettings userSettings,
            IRecordStatistics statisticsRecorder,
            ITimeProvider timeProvider,
            IBlurScreenFactory blurScreenFactory,
            IPeekerScreenFactory peekerScreenFactory,
            INotificationLauncher notificationLauncher,
            IFaceIdFeature faceIdFeature,
            IPowerSettingsWatcher powerSettingsWatcher)
        {
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _blurScreenFactory = blurScreenFactory;
            _peekerScreenFactory = peekerScreenFactory;
            _statisticsRecorder = statisticsRecorder;
            _notificationLauncher = notificationLauncher;
            _faceIdFeature = faceIdFeature;

            // The session timer starts here, so the first blur measures from construction.
            _sessionDuration = new SessionDuration(timeProvider);

            _powerSettingsWatcher = powerSettingsWatcher;
            _powerSettingsWatcher.BatterySaverStateChanged += BatterySaverStateChanged;

            eyeTrackingScreenProvider.TrackedDisplaySettingsChanged += EyeTrackingProvider_DisplaySettingsChanged;

            // The view model is built once and given to every peeker window the factory creates,
            // so the popup status survives window recreation.
            _peekerViewModel = new PeekerWindowViewModel(userSettings.Security.BlurScreen);

            // The first layout is built at once on the constructing thread; later layouts come
            // through the dispatcher.
            UpdateBlurWindows(_eyeTrackingScreenProvider.Current, _eyeTrackingScreenProvider.TrackedScreenIndex);
        }

        /// <summary>
        /// Idempotent: a second call returns at the flag. Unsubscribing first stops later display
        /// or battery events from touching the cleared list.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                _powerSettingsWatcher.BatterySaverStateChanged -= BatterySaverStateChanged;

                _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged -= EyeTrackingProvider_DisplaySettingsChanged;

                foreach (var window in _blurWindows)
                {
                    window.Dismiss();
                }
                _blurWindows = null;
                _peekerWindow = null;
                _faceData = null;

                _isDisposed = true;
            }
        }

        /// <summary>
        /// Window work is queued asynchronously to the application's dispatcher, or the current
        /// thread's when there is no application, because the windows are UI objects; the caller
        /// does not wait for the rebuild.
        /// </summary>
        private void EyeTrackingProvider_DisplaySettingsChanged(object sender, TrackedScreenAndDisplayConfigurationEventArgs e)
        {
            (Application.Current?.Dispatcher ?? System.Windows.Threading.Dispatcher.CurrentDispatcher).InvokeAsync(() => UpdateBlurWindows(e.Current, e.TrackedScreenIndex));
        }

        /// <summary>
        /// Also called after each rebuild so new windows get the current battery saver state; the
        /// null check lets it run after Dispose.
        /// </summary>
        private void BatterySaverStateChanged(bool status)
        {
            lock (_lock)
            {
                _blurWindows?.ForEach(x => x.SetBatterySaverStatus(status));
            }
        }

        /// <summary>
        /// The popup status is updated before the early return, so a repeated request still
        /// promotes a privacy popup to its peeker form.
        /// </summary>
        public void RequestPeekerBlurScreen()
        {
            lock (_lock)
            {
                // Peeker takes over the popup: None and PrivacySnooze become PeekerSnooze,
                // PrivacyWrongPerson becomes PeekerWrongPerson, and peeker states are kept.
                switch (_peekerViewModel.Status)
                {
                    case BlurredPopupState.None:
                    case BlurredPopupState.PrivacySnooze:
                        _peekerViewModel.Status = BlurredPopupState.PeekerSnooze;
                        break;
                    case BlurredPopupState.PeekerSnooze: break;
                    case BlurredPopupState.PeekerWrongPerson: break;
                    case BlurredPopupState.PrivacyWrongPerson:
                        _peekerViewModel.Status = BlurredPopupState.PeekerWrongPerson;
                        break;
                }

                if (_isPeekerBlurred)
                {
                    return;
                }

                // When privacy already holds the blur the windows are already blurred, so only the
                // flag changes and no second event or statistic is produced.
                if (!_isPrivacyBlurred)
                {
                    BlurInternal();
                }

                _isPeekerBlurred = true;
            }
        }

        /// <summary>
        /// Mirror of RequestPeekerBlurScreen: withdraws the peeker request and unblurs only if
        /// privacy is not also holding the blur.
        /// </summary>
        public void RequestPeekerUnblurScreen()
        {
            lock (_lock)
            {
                // A peeker popup falls back to its privacy form only while privacy still blurs;
                // otherwise UnblurInternal later resets it to None.
                switch (_peekerViewModel.Status)
                {
                    case BlurredPopupState.None: break;
                    case BlurredPopupState.PeekerSnooze:
                        if (_isPrivacyBlurred == true) _peekerViewModel.Status = BlurredPopupState.PrivacySnooze;
                        break;
                    case BlurredPopupState.PeekerWrongPerson:
                        if (_isPrivacyBlurred == true) _peekerViewModel.Status = BlurredPopupState.PrivacyWrongPerson;
                        break;
                    case BlurredPopupState.PrivacySnooze: break;
                    case BlurredPopupState.PrivacyWrongPerson: break;
                }

                if (!_isPeekerBlurred)
                {
                    return;
                }

                if (!_isPrivacyBlurred)
                {
                    UnblurInternal();
                }

                _isPeekerBlurred = false;
            }
        }

        public void SetPresenceMapVisible(bool visible)
        {
            lock (_lock)
            {
                _isPeekerPresenceMapOn = visible;

                _peekerWindow?.EnablePeekerPresenceMap(visible);
            }
        }

        /// <summary>
        /// Stored as well as forwarded so a later peeker window starts with the same detection
        /// setting.
        /// </summary>
        public void SetPeekerFacesVisible(bool visible)
        {
            lock (_lock)
            {
                _isPeekerDetectionEnabled = visible;

                _peekerWindow?.EnablePeekerDetection(visible);
            }
        }

        /// <summary>
        /// The window reference is copied under the lock and called outside it, so a possibly slow
        /// UI call does not hold _lock; the stored array goes to any peeker window created later.
        /// </summary>
        public void SetFaceData(FaceData[] faces)
        {
            IPeekerScreen peekerScreen = null;

            lock (_lock)
            {
                _faceData = faces;

                peekerScreen = _peekerWindow;
            }

            peekerScreen?.SetFaceData(faces);
        }

        /// <summary>
        /// The privacy popup is set only from None, so an existing peeker popup keeps priority.
        /// </summary>
        public void RequestPrivacyScreenBlur()
        {
            lock (_lock)
            {
                if (_peekerViewModel.Status == BlurredPopupState.None)
                {
                    _peekerViewModel.Status = BlurredPopupState.PrivacySnooze;
                }

                if (_isPrivacyBlurred)
                {
                    return;
                }

                if (!_isPeekerBlurred)
                {
                    BlurInternal();
                }

                _isPrivacyBlurred = true;
            }
        }

        /// <summary>
        /// No popup change here: if the peeker still blurs, its status stays; if not,
        /// UnblurInternal resets it to None.
        /// </summary>
        public void RequestPrivacyScreenUnblur()
        {
            lock (_lock)
            {
                if (!_isPrivacyBlurred)
                {
                    return;
                }

                if (!_isPeekerBlurred)
                {
                    UnblurInternal();
                }

                _isPrivacyBlurred = false;
            }
        }

        /// <summary>
        /// Turns the current snooze popup into the wrong-person popup of the same source; with no
        /// popup showing (None) nothing changes.
        /// </summary>
        public void ShowPrivacyScreenUnknownFaceAlert()
        {
            lock (_lock)
            {
                switch (_peekerViewModel.Status)
                {
                    case BlurredPopupState.None:
                        break;
                    case BlurredPopupState.PrivacySnooze:
                    case BlurredPopupState.PrivacyWrongPerson:
                        _peekerViewModel.Status = BlurredPopupState.PrivacyWrongPerson;
                        break;
                    case BlurredPopupState.PeekerSnooze:
                    case BlurredPopupState.PeekerWrongPerson:
                        _peekerViewModel.Status = BlurredPopupState.PeekerWrongPerson;
                        break;
                }
            }
        }

        /// <summary>
        /// Unlike the privacy alert, this sets the peeker wrong-person popup whatever the current
        /// status is.
        /// </summary>
        public void ShowPeekerUnknownFaceAlert()
        {
            lock (_lock)
            {
                _peekerViewModel.Status = BlurredPopupState.PeekerWrongPerson;
            }
        }

        /// <summary>
        /// Called only on a transition from not blurred to blurred, with _lock held.
        /// </summary>
        private void BlurInternal()
        {
            this.LogDebug("Blurring windows");
            // The list includes the peeker window, so every display is blurred.
            _blurWindows.ForEach(x => x.Blur());

            // The returned TimeSpan is recorded in seconds and passed on in the event.
            var sessionDuration = _sessionDuration.StartNewSession();
            _statisticsRecorder.Record("security.blur.visuals.shown", sessionDuration.TotalSeconds);

            this.BlurChanged?.Invoke(this, new BlurChangeEventArgs(isBlurred: true, duration: sessionDuration));
        }

        /// <summary>
        /// Called only when the last blur request is withdrawn, with _lock held.
        /// </summary>
        private void UnblurInternal()
        {
            // Clears any popup first, so the next blur starts from None.
            _peekerViewModel.Status = BlurredPopupState.None;

            this.LogDebug("Un-blurring windows");
            _blurWindows.ForEach(x => x.Unblur());

            var sessionDuration = _sessionDuration.StartNewSession();
            _statisticsRecorder.Record("security.blur.visuals.hidden", sessionDuration.TotalSeconds);

            // The shown statistic is recorded only when the launcher reports that the notification
            // was shown.
            if (_notificationLauncher.ShowNotification(NotificationType.UnBlurScreen))
            {
                _statisticsRecorder.Record("security.blur.stop.notification.shown");
            }

            // Re-enrollment is checked on each unblur, so the prompt can repeat every time the
            // screen unblurs while it is needed.
            if (_faceIdFeature.IsReEnrollmentNeeded)
            {
                _notificationLauncher.ShowNotification(NotificationType.FaceIDEnrollmentNeeded);
            }

            this.BlurChanged?.Invoke(this, new BlurChangeEventArgs(isBlurred: false, duration: sessionDuration));
        }

        /// <summary>
        /// True while at least one of the two requesters wants the screens blurred; new windows are
        /// blurred to match it.
        /// </summary>
        private bool IsBlurred => _isPrivacyBlurred || _isPeekerBlurred;

        /// <summary>
        /// Rebuilds the list so there is one window per screen, reusing old ones. Example: old list
        /// [A, P, B] with P the peeker window, three screens, tracked index 1: P is removed,
        /// leaving [A, B]; screen 0 takes A, screen 1 takes P, screen 2 takes B, nothing is
        /// dismissed. With one screen and tracked index 0, the list becomes [P] and A and B are
        /// dismissed.
        /// </summary>
        private void UpdateBlurWindows(IScreenAndDisplayConfiguration current, int trackedScreenIndex)
        { 
            var newWindows = new List<IBlurScreen>(current.Screens.Count);
            var oldWindowsToDelete = new List<IBlurScreen>();

            lock (_lock)
            {
                // A rebuild queued through the dispatcher can arrive after Dispose, when the list
                // is already null.
                if (_isDisposed)
                {
                    return;
                }

                if (_peekerWindow != null)
                {
                    // The peeker window is removed before reuse so it cannot be handed to an
                    // untracked screen as a plain blur window.
                    _blurWindows.Remove(_peekerWindow);
                    // A negative index means no tracked screen, so the peeker window is dropped
                    // and dismissed after the lock is released.
                    if (trackedScreenIndex < 0)
                    {
                        oldWindowsToDelete.Add(_peekerWindow);
                        _peekerWindow = null;
                    }
                }

                for (int i = 0; i < current.Screens.Count; ++i)
                {
                    IBlurScreen window;
                    if (i == trackedScreenIndex)
                    {
                        if (_peekerWindow == null)
                        {
                            _peekerWindow = _peekerScreenFactory.Create(_peekerViewModel);

                            // A new window starts unblurred, so it must match the current state;
                            // reused windows already carry it.
                            if (IsBlurred)
                            {
                                _peekerWindow.Blur();
                            }
                        }

                        // Applied to reused and new peeker windows alike, so stored settings and
                        // faces always reach the current one.
                        _peekerWindow.EnablePeekerPresenceMap(_isPeekerPresenceMapOn);
                        _peekerWindow.EnablePeekerDetection(_isPeekerDetectionEnabled);
                        _peekerWindow.SetFaceData(_faceData);

                        window = _peekerWindow;
                    }
                    else if (_blurWindows.Count > 0)
                    {
                        // Leftover windows are reused in their old order, so a window can move to
                        // a different screen; SetBounds below places it.
                        window = _blurWindows[0];
                        _blurWindows.RemoveAt(0);
                    }
                    else
                    {
                        window = _blurScreenFactory.Create();

                        if (IsBlurred)
                        {
                            window.Blur();
                        }
                    }

                    newWindows.Add(window);

                    // Each window is sized to its screen's bounds as returned by
                    // GetDiuScreenBounds.
                    window.SetBounds(current.Screens[i].GetDiuScreenBounds().ToSystemDrawingRectangle());
                }

                // Whatever was not reused is dismissed; this is done outside the lock so window
                // teardown does not hold _lock.
                oldWindowsToDelete.AddRange(_blurWindows);
                _blurWindows = newWindows;
            }

            foreach (var window in oldWindowsToDelete)
            {
                window.Dismiss();
            }

            // New windows do not yet know the battery saver state, so it is pushed to the whole
            // list after each rebuild.
            BatterySaverStateChanged(_powerSettingsWatcher.IsBatterySaverOn);
        }
    }
}
