using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.WindowsCore.ActionCenter
{
    using System;
    using System.Globalization;
    using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
    using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

    /// <summary>
    /// Configuration settings for the dismiss gaze-over behavior of the ActionCenter feature of the
    /// WindowsCore module.
    /// </summary>
    [LicenseConstraint(LicenseGuid = "c7b613ae-4c87-4046-9d40-7f8298da2280",
        TrueValue = ConstraintLevel.Enabled,
        FalseValue = ConstraintLevel.NotAvailable)]
    public class ActionCenterDismissSettings : SettingsBase, IFeatureSettings
    {
        /// <summary>
        /// Off by default, and without this license it is not available at all.
        /// </summary>
        public ActionCenterDismissSettings(SettingsRoot root) : base(root) { }

        [Setting("False")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue(nameof(Enabled))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                    nameof(Enabled));
            }
        }

        /// <summary>
        /// Gets or sets the pixels to add horizontally around the boundaries of the notification.
        /// </summary>
        [Setting("100")]
        public int InflateWidthAreaPx
        {
            // The default of 100 widens the area by 100 pixels horizontally; whether that applies
            // on each side is decided by the consumer.
            get { return Int32.Parse(GetPropertyValue(nameof(InflateWidthAreaPx))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                    nameof(InflateWidthAreaPx));
            }
        }

        /// <summary>
        /// Gets or sets the pixels to add vertically around the boundaries of the notification.
        /// </summary>
        [Setting("50")]
        public int InflateHeigthAreaPx
        {
            // The name is spelled as shown, and renaming it would change the stored key.
            get { return Int32.Parse(GetPropertyValue(nameof(InflateHeigthAreaPx))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                    nameof(InflateHeigthAreaPx));
            }
        }

        /// <summary>
        /// Gets or sets the timeout for the gaze dismiss behaviour.
        /// </summary>
        [Setting("120")]
        public int Timeout
        {
            // The unit is not stated here. Convert.ToInt32 and ToString use the current culture,
            // unlike the other properties.
            get { return Convert.ToInt32(GetPropertyValue(nameof(Timeout)));}
            set { SetPropertyValue(value.ToString(), nameof(Timeout)); }
        }
    }
}
