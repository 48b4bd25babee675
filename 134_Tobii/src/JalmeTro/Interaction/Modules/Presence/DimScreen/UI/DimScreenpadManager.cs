/*
 * Simulates dimming of the screenpad by covering the first non-primary eye-tracking screen with an
 * overlay window whose opacity rises as the requested brightness falls. SetSimulatedBrightness
 * stores the level and, on the WPF dispatcher thread, creates the window on first use and updates
 * the view model's opacity. A level of 100 instead closes the window through RestoreBrightness. If
 * the screenpad is inactive or no non-primary screen exists, no window is created and later calls
 * try again.
 */
using System;
using System.Linq;
using System.Windows;
using Tobii.Tech.NETCommon.Logging;
using Tobii.JalmeTro.Interaction.Core.Constraints;
using Tobii.JalmeTro.Interaction.Modules.Presence.DimScreen.UI;
using Tobii.JalmeTro.Interaction.TemporaryCommon;

namespace Tobii.JalmeTro.Interaction.Modules.Presence.DimScreen.UI
{
    public interface IDimScreenpadManager : IDisposable
    {
        void SetSimulatedBrightness(byte brightness);
        byte GetSimulatedBrightness();
    }

    public class DimScreenpadManager : IDimScreenpadManager
    {
        private const int MaxBrightness = 100;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly IScreenpad _screenpad;
        private DimScreenpadViewModel _dimScreenpadViewModel;
        private DimScreenpadWindow _dimScreenpadWindow;
        private int _currentBrightness;

        public DimScreenpadManager(IEyeTrackingScreenProvider eyeTrackingScreenProvider, IScreenpad screenpad)
        {
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _screenpad = screenpad;
            _currentBrightness = MaxBrightness;
        }

        public void SetSimulatedBrightness(byte brightness)
        {
            // A full level needs no overlay, so the window is closed rather than drawn at zero
            // opacity.
            if (brightness == MaxBrightness)
            {
                RestoreBrightness();
                return;
            }

            // Stored before dispatching so that the opacity update inside the action reads the new
            // level.
            _currentBrightness = brightness;
            // Window creation and view-model changes run on the UI thread through a blocking
            // dispatcher call.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (_dimScreenpadWindow == null)
                {
                    CreateDimWindow();
                }

                UpdateSimulatedDimmingOpacity();
            });
        }

        public byte GetSimulatedBrightness()
        {
            return (byte)_currentBrightness;
        }

        public void RestoreBrightness()
        {
            if (_dimScreenpadWindow != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Checked again inside the action, since the window may have been closed after
                    // the outer check.
                    _dimScreenpadWindow?.Close();
                    _dimScreenpadWindow = null;
                });
            }
            _currentBrightness = MaxBrightness;
        }

        public void Dispose()
        {
            RestoreBrightness();
        }

        private void UpdateSimulatedDimmingOpacity()
        {
            if (_dimScreenpadViewModel == null)
            {
                return;
            }

            // Example: brightness 40 with a maximum opacity of 0.8 gives (1 - 0.4) * 0.8 = 0.48.
            _dimScreenpadViewModel.Opacity = ((1.0 - (_currentBrightness / 100.0)) * _screenpad.SimulatedDimmingMaximumOpacity);
        }

        private void CreateDimWindow()
        {
            if (_dimScreenpadWindow != null)
            {
                return;
            }

            if (!_screenpad.IsActive())
            {
                return;
            }

            // Only non-primary screens qualify, and the first of them sets the overlay's size and
            // position.
            var screens = _eyeTrackingScreenProvider.Screens.Where(x => !x.IsPrimaryScreen).ToList();

            if (!screens.Any())
            {
                this.LogWarning("Could not dim screenpad as no active screen except for Primary is found");
                return;
            }

            // Opacity is set before the window is shown, so it first appears at the requested
            // level.
            _dimScreenpadViewModel = new DimScreenpadViewModel();
            UpdateSimulatedDimmingOpacity();

            var screen = screens.First();
            _dimScreenpadWindow = new DimScreenpadWindow
            {
                Width = (int)screen.GetDiuScreenWidth(),
                Height = (int)screen.GetDiuScreenHeight(),
                Top = (int)screen.GetDiuScreenTop(),
                Left = (int)screen.GetDiuScreenLeft(),
                DataContext = _dimScreenpadViewModel
            };

            _dimScreenpadWindow.Show();
        }
    }
}
