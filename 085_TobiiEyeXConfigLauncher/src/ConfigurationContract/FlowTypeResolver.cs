/*
 * Maps each flow to the one command-line switch passed to the configuration process, for example
 * Calibrate to -C.
 */
namespace Tobii.EyeX.ConfigLauncher.ConfigurationContract
{
    using System.Collections.Generic;

    public static class FlowTypeResolver
    {
        static readonly Dictionary<FlowType, string> FlowTypeToStartUpArgumentMapping = new Dictionary<FlowType, string>()
        {
            {FlowType.Calibrate, "-C"},
            {FlowType.CreateNewProfile, "-N"},
            {FlowType.EyePosition, "-P"},
            {FlowType.GuestCalibration, "-G"},
            {FlowType.QuickCalibration, "-Q"},
            {FlowType.ResolveConfiguration, "-R"},
            {FlowType.SetupDisplay, "-S"},
        };

        public static string GetStartupArgumentForFlowType(FlowType flowType)
        {
            // A value with no entry, such as an integer cast to FlowType, makes the dictionary
            // indexer throw KeyNotFoundException.
            return FlowTypeToStartUpArgumentMapping[flowType];
        }
    }
}
