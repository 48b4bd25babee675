using System;

namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes
{
    /// <summary>
    /// A condition put on a settings class. Its factory builds an IConstraint whose level is
    /// TrueValue while the condition holds and FalseValue while it does not.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public abstract class ConstraintAttribute : Attribute
    {
        public ConstraintLevel TrueValue { get; set; } = ConstraintLevel.Enabled;

        public ConstraintLevel FalseValue { get; set; } = ConstraintLevel.Disabled;
    }

    /// <summary>
    /// A fixed level.
    /// </summary>
    public sealed class PredefinedConstraintAttribute : ConstraintAttribute
    {
        public ConstraintLevel ConstraintLevel { get; set; }
    }

    /// <summary>
    /// Holds while the feature licence with this id is present.
    /// </summary>
    public sealed class LicenseConstraintAttribute : ConstraintAttribute
    {
        public string LicenseGuid { get; set; }
    }

    public sealed class AvatarFeatureEnabledConstraintAttribute : ConstraintAttribute
    {
        public AvatarFeatureStatus AvatarFeatureStatus { get; set; }
    }

    public enum AvatarFeatureStatus
    {
        Unknown,
        Off,
        AvatarEnabled,
        Whitelisted,
        NotWhitelisted
    }

    /// <summary>
    /// Holds while the battery saver is in the required state, unless the feature is one the
    /// battery saver is set to leave alone (BatterySaverIgnore).
    /// </summary>
    public sealed class BatterySaverConstraintAttribute : ConstraintAttribute
    {
        public BatterySaverStatus BatterySaverStatus { get; set; }

        public BatterySaverIgnore BatterySaverIgnore { get; set; }
    }

    public enum BatterySaverStatus
    {
        Disabled,
        Enabled,
        Off = Disabled,
        On = Enabled
    }

    [Flags]
    public enum BatterySaverIgnore
    {
        None = 0,
        VCam = 1
    }

    public sealed class KeyboardLightConfigConstraintAttribute : ConstraintAttribute
    {
        public KeyboardLightConfig KeyboardLightConfig { get; set; }
    }

    public enum KeyboardLightConfig
    {
        Available,
        Supported
    }

    public sealed class KeyboardLightEffectConfigConstraintAttribute : ConstraintAttribute
    {
        public KeyboardLightEffectConfig KeyboardLightConfig { get; set; }
    }

    public enum KeyboardLightEffectConfig
    {
        Available
    }
}
