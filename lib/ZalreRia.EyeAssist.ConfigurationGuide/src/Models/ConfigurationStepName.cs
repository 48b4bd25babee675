namespace ZalreRia.EyeAssist.ConfigurationGuide.Models
{
    /// <summary>
    /// The page names of the configuration guide.
    /// </summary>
    public class ConfigurationStepName
    {
        public const string Welcome = "Welcome";
        public const string WelcomeBack = "WelcomeBack";
        public const string Licensing = "Licensing";
        public const string EyeTracker = "EyeTracker";
        public const string DisplaySetup = "DisplaySetup";
        public const string Calibration = "Calibration";
        public const string CalibrationDone = "CalibrationDone";
        public const string ActivationMethod = "ActivationMethod";
        public const string Finish = "Finish";
    }
}
