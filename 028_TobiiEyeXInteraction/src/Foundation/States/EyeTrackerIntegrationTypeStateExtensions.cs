/*
 * Classifies the integration-type string reported by the engine by comparing it with fixed names.
 * IsPeripheral and IsHeadMounted each match one name, while IsBuiltIn matches any of the internal
 * base, internal display or external display names.
 */
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    public static class EyetrackerIntegrationTypeStateExtensions
    {
        /// <summary>
        /// These are mutable static fields, not constants, so assigning one changes what every
        /// check matches.
        /// </summary>
        public static string EyetrackerIntegrationTypePeripheral = "Peripheral";
        public static string EyetrackerIntegrationTypeInternalBase = "Internal_base";
        public static string EyetrackerIntegrationTypeInternalDisplay = "Internal_display";
        public static string EyetrackerIntegrationTypeExternalDisplay = "External_display";
        public static string EyetrackerIntegrationTypeHeadMounted = "HMD";
        public static string EyetrackerIntegrationTypeUnknown = "";

        public static bool IsPeripheral(this string value)
        {
            return value == EyetrackerIntegrationTypePeripheral;
        }

        /// <summary>
        /// An external display counts as built in here.
        /// </summary>
        public static bool IsBuiltIn(this string value)
        {
            return value == EyetrackerIntegrationTypeInternalDisplay
                || value == EyetrackerIntegrationTypeInternalBase
                || value == EyetrackerIntegrationTypeExternalDisplay;
        }

        public static bool IsHeadMounted(this string value)
        {
            return value == EyetrackerIntegrationTypeHeadMounted;
        }
    }
}
