/*
 * Keeps one blur window on every screen other than the tracked one and a single peeker window on
 * the tracked screen, and blurs or unblurs them all together. A privacy caller and a peeker caller
 * share one status stored in the peeker view model, and the Try methods move it between None,
 * PrivacySnooze, PrivacyWrongPerson, PeekerSnooze and PeekerWrongPerson. The privacy side cannot
 * lift a peeker blur. Every window call is sent synchronously to that window's dispatcher, and
 * _syncRoot guards swapping the blur window list, which is rebuilt whenever display settings
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class BlurManager : IPrivacyBlurManager, IPeekerBlurManager
    {
        /// <summary>
        /// Created on first access and bound to the shared view model, so every caller sees the
        /// same window and status.
        /// </summary>
        private PeekerWindow PeekerWindow
        {
            get
            {
                if (_peekerWindow == null)
                {
                    _peekerWindow = new PeekerWindow();
                    _peekerWindow.DataContext = _peekerViewModel;
                }
                return _peekerWindow;
            }
        }

        private PeekerWindow _peekerWindow;
        private List<BlurWindow> _blurWindow = new List<BlurWindow>();

        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly object _syncRoot = new object();
        private PeekerWindowViewModel _peekerViewModel;

        public BlurManager(IEyeTrackingScreenProvider eyeTrackingScreenProvider, IUserSettings userSettings)
        {
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;

            eyeTrackingScreenProvider.DisplaySettingsChanged += OnDisplaySettingsChanged;
            // Must come before UpdateBlurWindows, which reaches the PeekerWindow getter; otherwise
            // the window would be bound to a null DataContext.
            _peekerViewModel = new PeekerWindowViewModel(userSettings.Security.BlurScreen);
            UpdateBlurWindows();
        }

        private void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            UpdateBlurWindows();
        }

        /// <summary>
        /// The peeker takes over any privacy state and keeps the wrong-person flavour, for example
        /// PrivacyWrongPerson becomes PeekerWrongPerson. The result comes from the peeker window's
        /// Blur.
        /// </summary>
        public bool TryPeekerBlurScreen()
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
            return Blur();
        }

        /// <summary>
        /// Resets to None whatever the previous owner was, so it also ends a privacy blur.
        /// </summary>
        public bool TryPeekerUnblurScreen()
        {
            _peekerViewModel.Status = BlurredPopupState.None;
            return Unblur();
        }

        public void SetPeekerPresenceMapOnOff(bool state)
        {
            PeekerWindow.Dispatcher.Invoke(() => PeekerWindow.SetPeekerPresenceMapOnOff(state));
        }

        public void SetPeekerDetectionOnOff(bool state)
        {
            PeekerWindow.Dispatcher.Invoke(() => PeekerWindow.SetPeekerDetectionOnOff(state));
        }

        public void Tick(FaceData[] faces)
        {
            PeekerWindow.Dispatcher.Invoke(() => PeekerWindow.Tick(faces));
        }

        /// <summary>
        /// Shows the alert only while something is already blurred, and switches even a privacy
        /// state to PeekerWrongPerson. It does not blur by itself.
        /// </summary>
        public bool TryPeekerDisplayUnknownFaceAlert()
        {
            if (_peekerViewModel.Status == BlurredPopupState.None)
            {
                return false;
            }
            _peekerViewModel.Status = BlurredPopupState.PeekerWrongPerson;
            return true;
        }

        /// <summary>
        /// Claims the status only from None. An existing peeker state is kept, but the screens are
        /// still blurred.
        /// </summary>
        public bool TryPrivacyBlurScreen()
        {
            if (_peekerViewModel.Status == BlurredPopupState.None)
            {
                _peekerViewModel.Status = BlurredPopupState.PrivacySnooze;
            }
            return Blur();
        }

        /// <summary>
        /// Returns false without touching any window when nothing is blurred or the peeker owns the
        /// blur.
        /// </summary>
        public bool TryPrivacyUnblurScreen(bool animate)
        {
            switch (_peekerViewModel.Status)
            {
                case BlurredPopupState.PrivacySnooze:
                case BlurredPopupState.PrivacyWrongPerson:
                    _peekerViewModel.Status = BlurredPopupState.None;
                    break;
                case BlurredPopupState.None:
                case BlurredPopupState.PeekerSnooze:
                case BlurredPopupState.PeekerWrongPerson:
                    return false;
            }
            return Unblur();
        }

        /// <summary>
        /// Valid only while a privacy blur is active; it never changes the windows.
        /// </summary>
        public bool TryPrivacyDisplayUnknownFaceAlert()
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
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The lock is held across the synchronous dispatcher calls so the list cannot be swapped
        /// mid-loop. Only the peeker window's result is returned.
        /// </summary>
        private bool Blur()
        {
            lock (_syncRoot)
            {
                foreach (var window in _blurWindow)
                {
                    window.Dispatcher.Invoke(() => window.Blur());
                }

                return PeekerWindow.Dispatcher.Invoke(() => PeekerWindow.Blur());
            }
        }

        private bool Unblur()
        {
            lock (_syncRoot)
            {
                foreach (var window in _blurWindow)
                {
                    window.Dispatcher.Invoke(() => window.UnBlur());
                }

                return PeekerWindow.Dispatcher.Invoke(() => PeekerWindow.UnBlur());
            }
        }

        /// <summary>
        /// Works on a copy taken under the lock so the slow dispatcher calls run unlocked. Example:
        /// three existing windows and one non-tracked screen give window 0 moved there, windows 1
        /// and 2 closed, then both removed.
        /// </summary>
        private void UpdateBlurWindows()
        {
            var screens = _eyeTrackingScreenProvider.Screens.Where(s => s != _eyeTrackingScreenProvider.TrackedScreen).ToArray();
            var windows = new List<BlurWindow>();

            lock (_syncRoot)
            {
                windows.AddRange(_blurWindow);
            }

            while (windows.Count < screens.Length)
            {
                windows.Add(new BlurWindow());
            }

            for (int i = 0; i < windows.Count; i++)
            {
                // Invoke runs synchronously, so the captured i still holds this iteration's value
                // when the lambda reads it.
                windows[i].Dispatcher.Invoke(() =>
                {
                    if (i < screens.Length)
                    {
                        windows[i].MoveWindowTo(screens[i]);
                    }
                    else
                    {
                        windows[i].Close();
                    }
                });
            }

            while (windows.Count > screens.Length)
            {
                // Always removes the element at index screens.Length, which drops the closed
                // surplus windows from the end one by one.
                windows.RemoveAt(screens.Length);
            }

            lock (_syncRoot)
            {
                _blurWindow = windows;
            }

            // The peeker window follows the tracked screen after each rebuild.
            PeekerWindow.Dispatcher.Invoke(() => PeekerWindow.MoveWindowTo(_eyeTrackingScreenProvider.TrackedScreen));
        }
    }
}
