/*
 * Creates and tears down the privacy blur windows, always on the WPF UI thread through a
 * synchronous Dispatcher.Invoke. The public Try methods use _blurredWindow as the only "is
 * blurred" flag: blur runs only when it is null, and unblur and the alert run only when it is set.
 * Blurring shows a window over the eye-tracked screen with the snooze popup, then, if the
 * screenpad is active, a second popup-free window over the first non-primary screen. Unblurring
 * closes both windows and clears their fields. The unknown-face alert changes only the
 * tracked-screen window's view model.
 */
using System;
using System.Linq;
using Tobii.JalmeTro.Interaction.Settings.Configuration;
using Tobii.JalmeTro.Interaction.Settings.Configuration.Presence;
using Tobii.JalmeTro.Interaction.Core.Constraints;
using Tobii.JalmeTro.Interaction.Core.Extensions;
using Tobii.JalmeTro.Interaction.Modules.Presence.PrivacyBlur.UI;
using Tobii.JalmeTro.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.JalmeTro.Interaction.Modules.Presence
{
    /// <inheritdoc />
    public class BlurWindowsManager : IBlurWindowsManager
    {
        /// <summary>
        /// Queried on every blur, so the screenpad being switched on or off between blurs is picked
        /// up.
        /// </summary>
        private readonly IScreenpad _screenpad;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        /// <summary>
        /// Taken once from the user settings in the constructor and passed to both view models.
        /// </summary>
        private readonly BlurScreenSettings _blurScreenSettings;

        /// <summary>
        /// Non-null exactly while the tracked screen is blurred; it gates all three public Try
        /// methods.
        /// </summary>
        private BlurredPrivacyWindow _blurredWindow;
        /// <summary>
        /// Stays null when the screenpad is inactive or no non-primary screen exists.
        /// </summary>
        private BlurredPrivacyWindow _secondaryBlurredWindow;
        /// <summary>
        /// Not cleared on unblur; DisplayUnknownFaceAlert only reaches it while _blurredWindow is
        /// set.
        /// </summary>
        private BlurredPrivacyWindowViewModel _blurredPrivacyWindowViewModel;
        private BlurredPrivacyWindowViewModel _secondaryBlurredPrivacyWindowViewModel;

        public BlurWindowsManager(
            IUserSettings userSettings, IScreenpad screenpad, IEyeTrackingScreenProvider eyeTrackingScreenProvider)
        {
            _screenpad = screenpad;
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _blurScreenSettings = userSettings.Security.BlurScreen;
        }

        public bool TryBlurScreen()
        {
            // The check runs on the calling thread, before any dispatch; a false result means no
            // window was created.
            if (_blurredWindow != null)
            {
                return false;
            }

            // Invoke blocks until BlurScreen finishes, so the windows exist by the time true is
            // returned.
            System.Windows.Application.Current.Dispatcher.Invoke(BlurScreen);
            return true;
        }

        public bool TryUnblurScreen(bool animate = false)
        {
            if (_blurredWindow == null)
            {
                return false;
            }

            // Closes both windows, so the screenpad blur never outlives the tracked-screen blur.
            System.Windows.Application.Current.Dispatcher.Invoke(() => UnblurAllScreens(animate));
            return true;
        }

        public bool TryDisplayUnknownFaceAlert()
        {
            if (_blurredWindow == null)
            {
                return false;
            }

            // Returns true once the status has been changed; it does not check whether the alert
            // was already showing.
            System.Windows.Application.Current.Dispatcher.Invoke(DisplayUnknownFaceAlert);

            return true;
        }

        /// <summary>
        /// The tracked screen is blurred first. An exception there propagates to the caller and the
        /// screenpad is not blurred.
        /// </summary>
        private void BlurScreen()
        {
            try
            {
                BlurTrackedScreen();
                BlurScreenpad();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void BlurTrackedScreen()
        {
            if (_blurredWindow != null)
            {
                this.LogInfo("Skip blurring of tracked window as already blurred");
                return;
            }

            var screen = _eyeTrackingScreenProvider.TrackedScreen;

            LogScreenInfo(screen);

            var diuScreenBounds = screen.GetDiuScreenBounds();
            // Bounds are turned into device-independent units so the window fits the tracked
            // screen under any DPI scaling.
            _blurredPrivacyWindowViewModel =
                new BlurredPrivacyWindowViewModel(
                    _blurScreenSettings, 
                    diuScreenBounds.ToSystemDrawingRectangle())
                {
                    Status = BlurredPopupState.Snooze,
                };

            _blurredWindow = new BlurredPrivacyWindow { DataContext = _blurredPrivacyWindowViewModel };

            // Bounds are logged before Show, so the values stay in the log even if showing fails.
            this.LogInfo($"Show blur window for tracked screen with bounds width={diuScreenBounds.Width}, heigth={diuScreenBounds.Height}, top={diuScreenBounds.Top}, left={diuScreenBounds.Left}");

            _blurredWindow?.Show();
        }

        private void BlurScreenpad()
        {
            // An inactive screenpad is a normal case and is logged only at debug level.
            if (!_screenpad.IsActive())
            {
                this.LogDebug("Skip blurring of screenpad as not active");
                return;
            }

            if (_secondaryBlurredWindow != null)
            {
                this.LogInfo("Skip blurring of screenpad as already blurred");
                return;
            }

            // Any non-primary screen counts as the screenpad; with several of them, only the first
            // in provider order is blurred.
            var nonPrimaryScreens = _eyeTrackingScreenProvider.Screens.Where(x => !x.IsPrimaryScreen).ToList();

            if (!nonPrimaryScreens.Any())
            {
                this.LogWarning("Could not blur screenpad as no active screen except for Primary is found");
                return;
            }

            var screen = nonPrimaryScreens.First();

            LogScreenInfo(screen);

            var diuScreenBounds = screen.GetDiuScreenBounds();
            _secondaryBlurredPrivacyWindowViewModel =
                new BlurredPrivacyWindowViewModel(
                    _blurScreenSettings, 
                    diuScreenBounds.ToSystemDrawingRectangle())
                {
                    Status = BlurredPopupState.None,
                    ShowUnknownPerson = false,
                    ShowSnooze = false,
                };

            _secondaryBlurredWindow = new BlurredPrivacyWindow { DataContext = _secondaryBlurredPrivacyWindowViewModel };

            this.LogInfo($"Show secondary blur window for bounds width={diuScreenBounds.Width}, heigth={diuScreenBounds.Height}, top={diuScreenBounds.Top}, left={diuScreenBounds.Left}");

            _secondaryBlurredWindow?.Show();
        }

        /// <summary>
        /// The header says "Screenpad" but the method also runs for the tracked screen; its output
        /// goes to the debug log only.
        /// </summary>
        private void LogScreenInfo(ScreenInformation screen)
        {
            var builder = new System.Text.StringBuilder();
            builder.AppendLine("Screenpad screen info:");
            builder.AppendLine("DeviceName " + screen.DeviceName);
            builder.AppendLine($"DeviceBounds {screen.DeviceBounds}");
            builder.AppendLine($"Dpi {screen.Dpi}");
            builder.AppendLine($"PhysicalDimensions {screen.PhysicalDimensions}");
            builder.AppendLine($"GetDiuScreenHeight {screen.GetDiuScreenHeight()}");
            builder.AppendLine($"GetDiuScreenWidth {screen.GetDiuScreenWidth()}");
            builder.AppendLine($"GetDiuScreenTop {screen.GetDiuScreenTop()}");
            builder.AppendLine($"GetDiuScreenLeft {screen.GetDiuScreenLeft()}");
            this.LogDebug(builder.ToString());
        }

        /// <summary>
        /// Both fields are nulled so the next TryBlurScreen builds fresh windows and view models
        /// instead of reusing closed ones.
        /// </summary>
        private void UnblurAllScreens(bool animate)
        {
            this.LogInfo("Close blur window");
            _secondaryBlurredWindow?.Close();
            _secondaryBlurredWindow = null;
            _blurredWindow?.Close();
            _blurredWindow = null;
        }

        private void DisplayUnknownFaceAlert()
        {
            this.LogInfo("Show unknown face alert");

            // Only the tracked-screen popup shows the alert; the screenpad window keeps its blank
            // status.
            _blurredPrivacyWindowViewModel.Status = BlurredPopupState.WrongPerson;
        }
    }
}
