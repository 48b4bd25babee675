/*
 * Holds the keyboard shortcut text and an on/off flag for launching guest calibration. The
 * shortcut is stored and returned as raw text, while the flag converts between bool and its text
 * form. The class attributes tie availability to a device that has gaze capability and is
 * currently tracking.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.Gaze)]
    [TrackingDeviceStatusConstraint(RequiredDeviceStatus = DeviceStatus.Tracking)]
    public class GuestCalibrationLauncherSettings : SettingsBase, IFeatureSettings
    {
        #region Constructors

        public GuestCalibrationLauncherSettings(SettingsRoot settingsRoot) : base(settingsRoot)
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the shortcut for launching the guest calibration.
        /// </summary>
        [Setting("CTRL+SHIFT+SC_68")]
        public string Shortcut
        {
            // Returned unparsed, so the stored text comes back exactly as written.
            get { return GetPropertyValue(nameof(Shortcut)); }
            set { SetPropertyValue(value, nameof(Shortcut)); }
        }

        [Setting("True")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue(nameof(Enabled))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), nameof(Enabled));
            }
        }

        #endregion Properties
    }
}
