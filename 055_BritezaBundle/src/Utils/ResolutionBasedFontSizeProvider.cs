/*
 * Supplies bindable font sizes scaled to the height of the screen that shows the main window. A
 * single lazily created instance fits a straight line through two reference points of (screen
 * height, font size). It evaluates that line for the current screen to get the medium size and
 * derives the other five sizes by fixed ratios. It recomputes when Windows reports a display
 * settings change and notifies only for sizes that actually change.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;
using Briteza.Bundle.Utils.Extensions;
using Application = System.Windows.Application;

// ReSharper disable ArrangeRedundantParentheses
namespace Briteza.Bundle.Utils
{
    public class ResolutionBasedFontSizeProvider : INotifyPropertyChanged
    {
        /// <summary>
        /// Lazy creates the instance on the first access to Instance, and only once.
        /// </summary>
        private static readonly Lazy<ResolutionBasedFontSizeProvider> InternalInstance =
            new Lazy<ResolutionBasedFontSizeProvider>(() => { return new ResolutionBasedFontSizeProvider(); });

        /// <summary>
        /// Each Point is used as a pair: X is a screen height in device-independent units and Y is
        /// the medium font size for that height.
        /// </summary>
        private readonly Point _largeScreenHeightAndFontSize = new Point(1200, 22);
        private readonly Point _smallScreenHeightAndFontSize = new Point(768, 14);
        private readonly double _slope;
        private readonly double _yIntercept;

        private double _hugeFontSize;
        private double _largeFontSize;
        private double _mediumFontSize;
        private double _smallFontSize;
        private double _veryLargeFontSize;
        private double _verySmallFontSize;

        private ResolutionBasedFontSizeProvider()
        {
            // The line passes through both reference points. Slope = (22 - 14) / (1200 - 768) =
            // 1/54, about 0.0185. Intercept = 14 - 768/54, about -0.222. So a height of 768 gives
            // 14 and a height of 1200 gives 22.
            _slope = (_largeScreenHeightAndFontSize.Y - _smallScreenHeightAndFontSize.Y) /
                     (_largeScreenHeightAndFontSize.X - _smallScreenHeightAndFontSize.X);
            _yIntercept = _smallScreenHeightAndFontSize.Y - _slope * _smallScreenHeightAndFontSize.X;

            SystemEvents.DisplaySettingsChanged += SystemEventsOnDisplaySettingsChanged;

            // If no main window exists yet, Update returns early and every size stays 0 until a
            // later Update call.
            Update();
        }

        ~ResolutionBasedFontSizeProvider()
        {
            SystemEvents.DisplaySettingsChanged -= SystemEventsOnDisplaySettingsChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public static ResolutionBasedFontSizeProvider Instance => InternalInstance.Value;

        public double VerySmallFontSize
        {
            get => _verySmallFontSize;
            private set
            {
                // Exact comparison; PropertyChanged is raised only when the value differs, as in
                // every size setter here.
                if (_verySmallFontSize != value)
                {
                    _verySmallFontSize = value;
                    RaisePropertyChanged();
                }
            }
        }

        public double SmallFontSize
        {
            get => _smallFontSize;
            private set
            {
                if (_smallFontSize != value)
                {
                    _smallFontSize = value;
                    RaisePropertyChanged();
                }
            }
        }

        public double MediumFontSize
        {
            get => _mediumFontSize;
            private set
            {
                if (_mediumFontSize != value)
                {
                    _mediumFontSize = value;
                    RaisePropertyChanged();
                }
            }
        }

        public double LargeFontSize
        {
            get => _largeFontSize;
            private set
            {
                if (_largeFontSize != value)
                {
                    _largeFontSize = value;
                    RaisePropertyChanged();
                }
            }
        }

        public double VeryLargeFontSize
        {
            get => _veryLargeFontSize;
            private set
            {
                if (_veryLargeFontSize != value)
                {
                    _veryLargeFontSize = value;
                    RaisePropertyChanged();
                }
            }
        }

        public double HugeFontSize
        {
            get => _hugeFontSize;
            private set
            {
                if (_hugeFontSize != value)
                {
                    _hugeFontSize = value;
                    RaisePropertyChanged();
                }
            }
        }

        public void Update()
        {
            // Application.Current can be null outside a running WPF application, so it is
            // null-checked as well.
            var mainWindow = Application.Current?.MainWindow;
            if (mainWindow == null)
            {
                return;
            }

            var screen = Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(mainWindow).Handle);
            // Screen.FromHandle picks the monitor holding the main window, and its bounds height
            // is converted with ToDiu before the line is applied.
            UpdateFontSizes(screen.Bounds.Height.ToDiu());
        }

        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void UpdateFontSizes(double screenHeight)
        {
            // Order matters, because each size derives from one set just before it. For a height
            // of 1080: medium ≈ 19.78, small ≈ 15.82, very small ≈ 12.66, large ≈ 23.73, very
            // large ≈ 30.85, huge ≈ 40.11.
            MediumFontSize = _slope * screenHeight + _yIntercept;
            SmallFontSize = MediumFontSize * 0.8;
            VerySmallFontSize = SmallFontSize * 0.8;
            LargeFontSize = MediumFontSize * 1.2;
            VeryLargeFontSize = LargeFontSize * 1.3;
            HugeFontSize = VeryLargeFontSize * 1.3;
        }

        private void SystemEventsOnDisplaySettingsChanged(object sender, EventArgs eventArgs)
        {
            Update();
        }
    }
}
