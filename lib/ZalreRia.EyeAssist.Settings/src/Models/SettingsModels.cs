namespace ZalreRia.EyeAssist.Settings.Models
{
    /// <summary>
    /// The page names of the settings common to the EyeAssist programs: "group.page".
    /// </summary>
    public class SettingsMenuItemName
    {
        public const string Start = "Start";
        public const string EyeTrackingRoot = "EyeTracking";
        public const string InteractionRoot = "Interaction";
        public const string GeneralSettingsRoot = "GeneralSettings";
        public const string HelpAndUsageRoot = "HelpAndUsage";

        public const string EyeTrackingCalibration = EyeTrackingRoot + ".Calibration";
        public const string EyeTrackingAdvanced = EyeTrackingRoot + ".Advanced";
        public const string InteractionActivation = InteractionRoot + ".Activation";
        public const string InteractionFeedback = InteractionRoot + ".Feedback";
        public const string GeneralSettingsGeneral = GeneralSettingsRoot + ".General";
        public const string GeneralSettingsAbout = GeneralSettingsRoot + ".About";
        public const string HelpAndUsageHelp = HelpAndUsageRoot + ".Help";
        public const string HelpAndUsageUsage = HelpAndUsageRoot + ".Usage";
    }

    /// <summary>
    /// A line of the About page: a component and its version.
    /// </summary>
    public class ComponentInformation
    {
        public ComponentInformation(string name, string version)
        {
            Name = name;
            Version = version;
        }

        public string Name { get; private set; }

        public string Version { get; private set; }
    }
}
