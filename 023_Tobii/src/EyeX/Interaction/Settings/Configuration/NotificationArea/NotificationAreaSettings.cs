/*
 * Defines a module settings class and its icon feature settings, both backed by the same string
 * store keyed by property name. The module's root constructor creates the icon object on the same
 * root. The parameterless constructor passes null and leaves Icon null. Each class is gated only
 * by its own license constraint.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.NotificationArea
{  
    [LicenseConstraint(
        LicenseGuid = "e750c516-bf8e-4dcd-986a-8f8dbbb7ecd3",
        TrueValue = ConstraintLevel.Enabled,
        FalseValue = ConstraintLevel.NotAvailable)]
    public class NotificationAreaIconSettings : SettingsBase, IFeatureSettings
    {
        public NotificationAreaIconSettings(SettingsRoot root)
            : base(root)
        {
        }

        [Setting("True")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(this.GetPropertyValue("Enabled")); }
            // bool.ToString() yields "True" or "False" in every culture, so leaving out the
            // invariant culture gives the same text as the other settings classes.
            set { this.SetPropertyValue(value.ToString(), "Enabled"); }
        }
    }

    [LicenseConstraint(
        LicenseGuid = "2d26199a-2a5c-42a8-9f20-e2d7b8dfe908",
        TrueValue = ConstraintLevel.Enabled,
        FalseValue = ConstraintLevel.NotAvailable)]
    public class NotificationAreaSettings : SettingsBase, IModuleSettings
    {
        public NotificationAreaSettings()
            : base(null)
        {
        }

        public NotificationAreaSettings(SettingsRoot root)
            : base(root)
        {
            this.Icon = new NotificationAreaIconSettings(root);
        }

        [Setting("True")]
        public virtual bool Enabled
        {
            get { return Convert.ToBoolean(this.GetPropertyValue("Enabled")); }
            set { this.SetPropertyValue(value.ToString(), "Enabled"); }
        }

        /// <summary>
        /// The private setter means only the constructor assigns it; being virtual, it can be
        /// overridden by a subclass.
        /// </summary>
        public virtual NotificationAreaIconSettings Icon { get; private set; }
    }
}
