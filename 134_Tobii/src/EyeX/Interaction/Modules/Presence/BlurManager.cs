/*
 * Blurs every screen while either of two independent requests, a privacy blur or a peeker blur, is
 * active, and keeps a popup status that tells the peeker window which reason to show. The screen
 * the eye tracker follows gets the single peeker window and every other screen gets a plain blur
 * window; that set is built at construction and rebuilt on each display change. Each request
 * method flips its own flag under one lock, and only the first request to turn on or the last to
 * turn off blurs or unblurs the windows, records statistics and raises BlurChanged. Face data and
 * the presence-map and detection switches are cached so that a newly created peeker window starts
 * with them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.ExperienceAppCommunication.Notifications;
using Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API.MultiFace;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class BlurManager : IPrivacyBlurManager, IBlurManager, IPeekerBlurManager, IDisposable
    {
        /// <summary>
        /// Guards every flag, the window list, the peeker window and the popup status. BlurChanged
        /// handlers and the window calls made from BlurInternal and UnblurInternal run while it is
        /// held.
        /// </summary>
        private readonly object _lock = new object();

        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly IRecordStatistics _statisticsRecorder;
        private readonly PeekerWindowViewModel _peekerViewModel;
        private readonly IBlurScreenFactory _blurScreenFactory;
        private readonly IPeekerScreenFactory _peekerScreenFactory;
        private readonly INotificationLauncher _notificationLauncher;
        private readonly IFaceIdFeature _faceIdFeature;
        private readonly SessionDuration _sessionDuration;

        /// <summary>
        /// One window per screen in screen order, including the peeker window at the tracked index.
        /// Set to null on Dispose.
        /// </summary>
        private List<IBlurScreen> _blurWindows = new List<IBlurScreen>();
        /// <summary>
        /// Also placed in _blurWindows when a tracked screen exists, but kept apart so
        /// UpdateBlurWindows never hands it out as a plain blur window.
        /// </summary>
        private IPeekerScreen _peekerWindow;

        /// <summary>
        /// Cached so that a peeker window created later by UpdateBlurWindows gets the same
        /// settings.
        /// </summary>
        private bool _isPeekerPresenceMapOn;
        private bool _isPeekerDetectionEnabled;

        /// <summary>
        /// The two flags are independent and the screens stay blurred while either is true.
        /// Example: peeker blur, then privacy blur, then peeker unblur leaves the screens blurred;
        /// only the following privacy unblur calls UnblurInternal.
        /// </summary>
        private bool _isPrivacyBlurred;
        private bool _isPeekerBlurred;
        private bool _isDisposed;

        /// <summary>
        /// Last faces passed to SetFaceData, replayed into the peeker window on each
        /// UpdateBlurWindows.
        /// </summary>
        private FaceData[] _faceData;

        public event EventHandler<BlurChangeEventArgs> BlurChanged;

        public BlurManager(IEyeTrackingScreenProvider eyeTrackingScreenProvider,
            IUserSettings userSettings,
            IRecordStatistics statisticsRecorder,
            ITimeProvider timeProvider,
            IBlurScreenFactory blurScreenFactory,
            IPeekerScreenFactory peekerScreenFactory,
            INotificationLauncher notificationLauncher,
            IFaceIdFeature faceIdFeature)
        {
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _blurScreenFactory = blurScreenFactory;
            _peekerScreenFactory = peekerScreenFactory;
            _statisticsRecorder = statisticsRecorder;
            _notificationLauncher = notificationLauncher;
            _faceIdFeature = faceIdFeature;

            _sessionDuration = new SessionDuration(timeProvider);

            // Subscribed before the first window build, so any display change from here on
            // rebuilds the windows.
            _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged += EyeTrackingProvider_DisplaySettingsChanged;

            _peekerViewModel = new PeekerWindowViewModel(userSettings.Security.BlurScreen);

            // Builds the initial windows from the current configuration. They start unblurred
            // because both flags are still false.
            UpdateBlurWindows(_eyeTrackingScreenProvider.Current, _eyeTrackingScreenProvider.TrackedScreenIndex);
        }

        /// <summary>
        /// A second call returns early. Dismisses every window and nulls the list, after which
        /// UpdateBlurWindows returns without doing any work.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged -= EyeTrackingProvider_DisplaySettingsChanged;

                foreach (var screen in _blurWindows)
                {
                    screen.Dismiss();
                }

                _blurWindows = null;
                _peekerWindow = null;
                _faceData = null;

                _isDisposed = true;
            }
        }

        private void EyeTrackingProvider_DisplaySettingsChanged(object sender, TrackedScreenAndDisplayConfigurationEventArgs e)
        {
            UpdateBlurWindows(e.Current, e.TrackedScreenIndex);
        }

        /// <summary>
        /// Peeker popup states take priority: a snooze or no status becomes PeekerSnooze, and a
        /// privacy wrong-person alert becomes PeekerWrongPerson. The windows are blurred only if
        /// the privacy blur isn't already holding them blurred.
        /// </summary>
        public void RequestPeekerBlurScreen()
        {
            lock (_lock)
            {
                switch (_peekerViewModel.Status)
                {
                    case BlurredPopupState.None:
                    case BlurredPopupState.PrivacySnooze:
                        _peekerViewModel.Status = BlurredPopupState.PeekerSnooze;
                        break;
                    case BlurredPopupState.PrivacyWrongPerson:
                        _peekerViewModel.Status = BlurredPopupState.PeekerWrongPerson;
                        break;
                    case BlurredPopupState.PeekerSnooze:
                    case BlurredPopupState.PeekerWrongPerson:
                        break;
                }

                if (_isPeekerBlurred)
                {
                    return;
                }

                if (!_isPrivacyBlurred)
                {
                    BlurInternal();
                }

                _isPeekerBlurred = true;
            }
        }

        /// <summary>
        /// Clears the popup status, then unblurs the windows only when the peeker had blurred them
        /// and no privacy blur is keeping them blurred.
        /// </summary>
        public void RequestPeekerUnblurScreen()
        {
            lock (_lock)
            {
                _peekerViewModel.Status = BlurredPopupState.None;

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
                // The peeker window is null until a tracked screen exists; the cached flag covers
                // that case.
                _peekerWindow?.EnablePeekerPresenceMap(visible);
            }
        }

        public void SetPeekerFacesVisible(bool visible)
        {
            lock (_lock)
            {
                _isPeekerDetectionEnabled = visible;
                _peekerWindow?.EnablePeekerDetection(visible);
            }
        }

        /// <summary>
        /// Stores the faces under the lock but calls the peeker window after releasing it, so the
        /// window call doesn't hold up other callers of this class.
        /// </summary>
        public void SetFaceData(FaceData[] faces)
        {
            IPeekerScreen peekerWindowTemp = null;
            lock (_lock)
            {
                _faceData = faces;
                peekerWindowTemp = _peekerWindow;
            }

            if (peekerWindowTemp != null)
            {
                peekerWindowTemp.SetFaceData(faces);
            }
        }

        /// <summary>
        /// Sets PrivacySnooze only from None, so a peeker status that is already shown is kept. A
        /// repeated request returns early without a second BlurInternal.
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
        /// Only privacy popup states are cleared; a peeker status is left for
        /// RequestPeekerUnblurScreen to clear.
        /// </summary>
        public void RequestPrivacyScreenUnblur()
        {
            lock (_lock)
            {
                switch (_peekerViewModel.Status)
                {
                    case BlurredPopupState.None:
                    case BlurredPopupState.PeekerSnooze:
                    case BlurredPopupState.PeekerWrongPerson:
                        break;
                    case BlurredPopupState.PrivacySnooze:
                    case BlurredPopupState.PrivacyWrongPerson:
                        _peekerViewModel.Status = BlurredPopupState.None;
                        break;
                }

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
        /// Upgrades a privacy snooze to the wrong-person alert. With no popup, or with a peeker
        /// popup, the status is left as it is.
        /// </summary>
        public void ShowPrivacyScreenUnknownFaceAlert()
        {
            lock (_lock)
            {
                switch (_peekerViewModel.Status)
                {
                    case BlurredPopupState.PrivacySnooze:
                    case BlurredPopupState.PrivacyWrongPerson:
                        _peekerViewModel.Status = BlurredPopupState.PrivacyWrongPerson;
                        break;
                    case BlurredPopupState.None:
                    case BlurredPopupState.PeekerSnooze:
                    case BlurredPopupState.PeekerWrongPerson:
                        break;
                }
            }
        }

        /// <summary>
        /// Overrides any current status, whether privacy or peeker.
        /// </summary>
        public void ShowPeekerUnknownFaceAlert()
        {
            lock (_lock)
            {
                _peekerViewModel.Status = BlurredPopupState.PeekerWrongPerson;
            }
        }

        /// <summary>
        /// Called under _lock only on the change from no blur to blur. The TimeSpan from
        /// StartNewSession goes both to the statistic and to BlurChanged.
        /// </summary>
        private void BlurInternal()
        {
            _blurWindows.ForEach(x => x.Blur());
            var duration = _sessionDuration.StartNewSession();
            _statisticsRecorder.Record("security.blur.visuals.shown", duration.TotalSeconds);
            BlurChanged?.Invoke(this, new BlurChangeEventArgs(true, duration));
        }

        /// <summary>
        /// Mirrors BlurInternal for the change back to no blur. It also asks the notification
        /// launcher for an unblur notice, recording a statistic only when the launcher reports that
        /// the notice was shown, and prompts Face ID re-enrollment when the feature says it is
        /// needed.
        /// </summary>
        private void UnblurInternal()
        {
            _blurWindows.ForEach(x => x.Unblur());
            var duration = _sessionDuration.StartNewSession();
            _statisticsRecorder.Record("security.blur.visuals.hidden", duration.TotalSeconds);
            if (_notificationLauncher.ShowNotification(NotificationType.UnBlurScreen))
            {
                _statisticsRecorder.Record("security.blur.stop.notification.shown");
            }

            if (_faceIdFeature.IsReEnrollmentNeeded)
            {
                _notificationLauncher.ShowNotification(NotificationType.FaceIDEnrollmentNeeded);
            }

            BlurChanged?.Invoke(this, new BlurChangeEventArgs(false, duration));
        }

        private bool IsBlurred => _isPrivacyBlurred || _isPeekerBlurred;

        /// <summary>
        /// Rebuilds the per-screen window list: trackedScreenIndex gets the peeker window, and the
        /// other indexes reuse old blur windows front to back, then new ones from the factory.
        /// Example: three old windows (the peeker plus two) and a change to two screens with index
        /// 0 tracked gives the peeker at 0 and the first old blur window at 1, and the second old
        /// blur window is dismissed.
        /// </summary>
        private void UpdateBlurWindows(IScreenAndDisplayConfiguration current, int trackedScreenIndex)
        {
            List<IBlurScreen> newBlurWindows = new List<IBlurScreen>(current.Screens.Count);
            List<IBlurScreen> blurWindowsToRemove = new List<IBlurScreen>();
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                // Taken out of the list so the reuse branch below can't pick it. A negative index
                // means there is no tracked screen, so the peeker window is dismissed.
                if (_peekerWindow!=null)
                {
                    _blurWindows.Remove(_peekerWindow);
                    if (trackedScreenIndex<0)
                    {
                        blurWindowsToRemove.Add(_peekerWindow);
                        _peekerWindow = null;
                    }
                }
           
                for (int i = 0; i < current.Screens.Count; i++)
                {
                    IBlurScreen target;
                    if (i == trackedScreenIndex)
                    {
                        if (_peekerWindow == null)
                        {
                            _peekerWindow = _peekerScreenFactory.Create(_peekerViewModel);
                            // New windows copy the current blur state, so a screen added while
                            // blurred is blurred too.
                            if (IsBlurred)
                            {
                                _peekerWindow.Blur();
                            }
                        }

                        // These settings are reapplied to the peeker window on every rebuild, not
                        // only when it is new.
                        _peekerWindow.EnablePeekerPresenceMap(_isPeekerPresenceMapOn);
                        _peekerWindow.EnablePeekerDetection(_isPeekerDetectionEnabled);
                        _peekerWindow.SetFaceData(_faceData);
                        target = _peekerWindow;
                    }
                    else if (_blurWindows.Any())
                    {
                        target = _blurWindows.First();
                        _blurWindows.RemoveAt(0);
                    }
                    else
                    {
                        target = _blurScreenFactory.Create();
                        if (IsBlurred)
                        {
                            target.Blur();
                        }
                    }

                    newBlurWindows.Add(target);
                    // Bounds are set for reused windows too, because a screen can move or change
                    // size.
                    target.SetBounds(current.Screens[i].GetDiuScreenBounds().ToSystemDrawingRectangle());
                }

                // Old windows that weren't reused are dismissed after the lock is released.
                blurWindowsToRemove.AddRange(_blurWindows);
                _blurWindows = newBlurWindows;
            }

            foreach (var screen in blurWindowsToRemove)
            {
                screen.Dismiss();
            }
        }
    }

    /// <summary>
    /// Payload of BlurChanged: the new blur state and the TimeSpan the session timer returned at
    /// that change.
    /// </summary>
    public sealed class BlurChangeEventArgs : EventArgs
    {
        public BlurChangeEventArgs(bool isBlurred, TimeSpan duration)
        {
            IsCurrentlyBlurred = isBlurred;
            SessionDuration = duration;
        }

        public bool IsCurrentlyBlurred { get; }
        public TimeSpan SessionDuration { get; }
    }
}
