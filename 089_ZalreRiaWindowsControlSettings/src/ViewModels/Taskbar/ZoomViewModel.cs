/*
 * Converts between two sliders with a range of 0 to 7, zoom depth and zoom speed, and the stored
 * zoom duration and scaling velocity settings. Velocity is speed + 1. Depth and speed together
 * give the duration through CalculateZoomDuration, and CalculateZoomDepth reverses that
 * calculation. Slider setters write the settings along with their high-precision variants.
 * Provider change events recompute the sliders by writing the backing fields directly, so reading
 * the settings never writes them back. Speed must be known before depth, because depth comes from
 * the stored duration and the current speed; Dispose detaches both event handlers.
 */
using ZalreRia.EyeAssist.Client.Settings;
using ZalreRia.EyeAssist.Menus;
using ZalreRia.EyeAssist.Menus.MenuItems;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace ZalreRia.WindowsControl.Settings.ViewModels.Taskbar
{
    public sealed class ZoomViewModel : MenuItem
    {
        /// <summary>
        /// The high-precision duration is twice the standard duration.
        /// </summary>
        private const Double HighPrecisionMultiplier = 2.0;

        private const Int32 SpeedFactor = 1;
        private const int SpeedMinValue = 1;

        /// <summary>
        /// The high-precision velocity is 0.8 times the standard velocity.
        /// </summary>
        private const Double HighPrecisionSpeedMultiplier = 0.8;
        /// <summary>
        /// Duration and depth are linked by duration = 1400 * (3 + 0.5 * depth) / (1 + speed).
        /// </summary>
        private const Double PrecisionToZoomDurationFactor = 1400;
        private const Double ZoomFactorMinValue = 3.0;
        private const Double ZoomFactorStep = 0.5;

        private Int32 _zoomDepthValue;
        private Int32 _zoomDepthMinimumValue;
        private Int32 _zoomDepthMaximumValue;

        private Int32 _zoomSpeedValue;
        private Int32 _zoomSpeedMinimumValue;
        private Int32 _zoomSpeedMaximumValue;

        public ZoomViewModel(string name, IMenuController menuController, Dictionary<string, string> tabs, SettingsProvider settingsProvider, SharedComponents.Localization.ILocalizedResources localizedResources)
            : base(name, menuController, settingsProvider, localizedResources)
        {
            Tabs = tabs;
           
            // The ranges must be set before the Update calls, because the Calculate methods clamp
            // against these properties.
            ZoomSpeedMinimumValue = 0;
            ZoomSpeedMaximumValue = 7;
            ZoomDepthMinimumValue = 0;
            ZoomDepthMaximumValue = 7;

            // Speed is computed first because UpdateZoomDepth reads ZoomSpeedValue.
            UpdateZoomSpeed();
            UpdateZoomDepth();

            SettingsProvider.WindowsControlStandardZoomDurationChanged += OnStandardZoomDurationChanged;
            SettingsProvider.WindowsControlStandardScalingVelocityChanged += OnStandardScalingVelocityChanged;
        }

        public Int32 ZoomDepthMinimumValue
        {
            get
            {
                return _zoomDepthMinimumValue;
            }
            set
            {
                _zoomDepthMinimumValue = value;
                NotifyPropertyChanged("ZoomDepthMinimumValue");
            }
        }

        public Int32 ZoomDepthMaximumValue
        {
            get
            {
                return _zoomDepthMaximumValue;
            }
            set
            {
                _zoomDepthMaximumValue = value;
                NotifyPropertyChanged("ZoomDepthMaximumValue");
            }
        }

        public Int32 ZoomDepthValue
        {
            get
            {
                return _zoomDepthValue;
            }
            set
            {
                if (_zoomDepthValue != value)
                {
                    _zoomDepthValue = value;
                    StoreZoomDurationSettings(_zoomDepthValue, _zoomSpeedValue);
                    NotifyPropertyChanged("ZoomDepthValue");
                }
            }
        }

        public Int32 ZoomSpeedMinimumValue
        {
            get
            {
                return _zoomSpeedMinimumValue;
            }
            set
            {
                _zoomSpeedMinimumValue = value;
                NotifyPropertyChanged("ZoomSpeedMinimumValue");
            }
        }

        public Int32 ZoomSpeedMaximumValue
        {
            get
            {
                return _zoomSpeedMaximumValue;
            }
            set
            {
                _zoomSpeedMaximumValue = value;
                NotifyPropertyChanged("ZoomSpeedMaximumValue");
            }
        }

        public Int32 ZoomSpeedValue
        {
            get
            {
                return _zoomSpeedValue;
            }
            set
            {
                if (_zoomSpeedValue != value)
                {
                    _zoomSpeedValue = value;
                    // Speed changes the duration for the same depth, so both settings are
                    // rewritten, the duration first, as a velocity change recomputes the depth from it.
                    StoreZoomDurationSettings(_zoomDepthValue, _zoomSpeedValue);
                    StoreZoomSpeedSettings(_zoomSpeedValue);
                    NotifyPropertyChanged("ZoomSpeedValue");
                }
            }
        }

        /// <summary>
        /// Reverses CalculateZoomDuration. Speed is clamped to its range but the result is not, so
        /// a stored duration outside the slider range gives a depth below 0 or above 7. Example:
        /// duration 2800 with speed 1 gives 2800 * 2 / 1400 = 4, then (4 - 3) / 0.5 = 2.
        /// </summary>
        public Int32 CalculateZoomDepth(Int32 zoomDuration, Int32 zoomSpeed)
        {
            Int32 zoomDepth;

            if (zoomSpeed < ZoomSpeedMinimumValue)
            {
                zoomSpeed = ZoomSpeedMinimumValue;
            }
            else if (zoomSpeed > ZoomSpeedMaximumValue)
            {
                zoomSpeed = ZoomSpeedMaximumValue;
            }

            // The product zoomDuration * (1 + zoomSpeed) is integer arithmetic done before the
            // division by a Double; Convert.ToInt32 rounds to the nearest integer, with halves
            // going to even.
            zoomDepth = Convert.ToInt32((((zoomDuration * (1 + zoomSpeed)) / PrecisionToZoomDurationFactor) - ZoomFactorMinValue) / ZoomFactorStep);

            return zoomDepth;
        }

        /// <summary>
        /// Both inputs are clamped first. Example: depth 7 with speed 7 gives 1400 * 6.5 / 8 =
        /// 1137.5, which rounds to 1138; depth 0 with speed 0 gives 4200.
        /// </summary>
        public Int32 CalculateZoomDuration(Int32 zoomDepth, Int32 zoomSpeed)
        {
            if (zoomDepth < ZoomDepthMinimumValue)
            {
                zoomDepth = ZoomDepthMinimumValue;
            }
            else if (zoomDepth > ZoomDepthMaximumValue)
            {
                zoomDepth = ZoomDepthMaximumValue;
            }

            if (zoomSpeed < ZoomSpeedMinimumValue)
            {
                zoomSpeed = ZoomSpeedMinimumValue;
            }
            else if (zoomSpeed > ZoomSpeedMaximumValue)
            {
                zoomSpeed = ZoomSpeedMaximumValue;
            }

            return Convert.ToInt32(PrecisionToZoomDurationFactor * (ZoomFactorMinValue + (ZoomFactorStep * zoomDepth)) / (1 + zoomSpeed));
        }

        protected override void Dispose(Boolean disposeManaged)
        {
            base.Dispose(disposeManaged);

            SettingsProvider.WindowsControlStandardZoomDurationChanged -= OnStandardZoomDurationChanged;
            SettingsProvider.WindowsControlStandardScalingVelocityChanged -= OnStandardScalingVelocityChanged;
        }

        private void UpdateZoomDepth()
        {
            // Assigns the field rather than the property, so recomputing from the settings does
            // not store the duration again.
            _zoomDepthValue = CalculateZoomDepth(SettingsProvider.WindowsControlStandardZoomDuration, ZoomSpeedValue);
            NotifyPropertyChanged(() => ZoomDepthValue);
        }

        private void UpdateZoomSpeed()
        {
            // (velocity - 1) / 1 is rounded to the nearest integer, with halves going to even, and
            // is not clamped. Example: a velocity of 3.0 gives speed 2.
            _zoomSpeedValue = Convert.ToInt32((SettingsProvider.WindowsControlStandardScalingVelocity - SpeedMinValue) / SpeedFactor);
            NotifyPropertyChanged(() => ZoomSpeedValue);
        }

        private void OnStandardScalingVelocityChanged(object sender, SettingsChangedEventArgs<Double> e)
        {
            UpdateZoomSpeed();
            UpdateZoomDepth();
        }

        private void OnStandardZoomDurationChanged(object sender, SettingsChangedEventArgs<Int32> e)
        {
            UpdateZoomDepth();
        }

        private void StoreZoomSpeedSettings(Int32 zoomSpeed)
        {
            // Reverses UpdateZoomSpeed: speed 4 stores velocity 5 and high-precision velocity 4.0.
            Int32 windowsControlStandardScalingVelocity = zoomSpeed + SpeedFactor;

            SettingsProvider.WindowsControlStandardScalingVelocity = windowsControlStandardScalingVelocity;
            SettingsProvider.WindowsControlHighPrecisionScalingVelocity = windowsControlStandardScalingVelocity * HighPrecisionSpeedMultiplier;
        }

        private void StoreZoomDurationSettings(Int32 zoomDepth, Int32 zoomSpeed)
        {
            Int32 windowsControlStandardZoomDuration = CalculateZoomDuration(zoomDepth, zoomSpeed);

            // Depth is an integer, so this is true for depth 0 or below; the unclamped depth is
            // used here, unlike in the duration calculation.
            SettingsProvider.WindowsControlBypassZoom = zoomDepth < 0.5;
            SettingsProvider.WindowsControlStandardZoomDuration = windowsControlStandardZoomDuration;
            // Example: a standard duration of 2800 stores 5600 for high precision.
            SettingsProvider.WindowsControlHighPrecisionZoomDuration = Convert.ToInt32(windowsControlStandardZoomDuration * HighPrecisionMultiplier);
        }
    }
}
