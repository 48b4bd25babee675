/*
 * Groups the action center module: an Enabled flag, a popup timeout and three feature sections,
 * all built from the root passed to the only constructor. It is gated by a license condition
 * alone, which maps failure to NotAvailable.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.WindowsCore.ActionCenter
{
    [LicenseConstraint(LicenseGuid = "0ea6c7e5-df6e-431f-a78e-1e336f771363", TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    public class ActionCenterSettings : SettingsBase, IModuleSettings
    {
        public ActionCenterSettings(SettingsRoot settingsRoot) : base(settingsRoot)
        {
            // The sections are created here, and since there is no parameterless constructor,
            // every instance gets all three, sharing this root.
            NotificationDismiss = new NotificationDismissSettings(settingsRoot);
            Dismiss = new ActionCenterDismissSettings(settingsRoot);
            Focus = new ActionCenterFocusSettings(settingsRoot);
        }

        public NotificationDismissSettings NotificationDismiss { get; private set; }
        public ActionCenterDismissSettings Dismiss { get; private set; }
        public ActionCenterFocusSettings Focus { get; private set; }

        [Setting("True")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture), "Enabled"); }
        }

        /// <summary>
        /// Reads with Convert.ToInt32, so a null stored value gives 0. The integer settings of the
        /// Focus and NotificationDismiss sections use Int32.Parse instead, which throws on null.
        /// </summary>
        [Setting("300")]
        public int PopupHasGazeReadyToCloseTimeoutMs
        {
            get { return Convert.ToInt32(GetPropertyValue("PopupHasGazeReadyToCloseTimeoutMs")); }
            set { SetPropertyValue(value.ToString(), "PopupHasGazeReadyToCloseTimeoutMs"); }
        }
    }
}
