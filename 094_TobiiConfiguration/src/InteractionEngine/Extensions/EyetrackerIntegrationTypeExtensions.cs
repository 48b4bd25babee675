/*
 * Converts an integration-type string read from a device into the EyeTrackerIntegrationType enum,
 * with one exact string per member.
 */
using Tobii.EyeX.Config;

namespace Tobii.Configuration.InteractionEngine.Extensions
{
    public static class EyetrackerIntegrationTypeExtensions
    {
	    /// <summary>
	    /// Each constant maps to one enum member, such as "HMD" to HeadMountedDisplay and
	    /// "Internal_base" to InternalBase. Because every string is distinct, the order of the
	    /// checks below does not change the result.
	    /// </summary>
	    private const string EyetrackerIntegrationTypePeripheral = "Peripheral";
	    private const string EyetrackerIntegrationTypeInternalBase = "Internal_base";
	    private const string EyetrackerIntegrationTypeInternalDisplay = "Internal_display";
	    private const string EyetrackerIntegrationTypeExternalDisplay = "External_display";
	    private const string EyetrackerIntegrationTypeHeadMounted = "HMD";

		/// <summary>
		/// Case-sensitive exact match. Null, empty and unknown strings all give Unknown.
		/// </summary>
		public static EyeTrackerIntegrationType ToEyeTrackerIntegrationType(this string value)
        {
			if (string.IsNullOrEmpty(value))
			{
				return EyeTrackerIntegrationType.Unknown;
			}

			if (value == EyetrackerIntegrationTypeInternalDisplay)
			{
				return EyeTrackerIntegrationType.InternalDisplay;
			}

			if (value == EyetrackerIntegrationTypeInternalBase)
			{
				return EyeTrackerIntegrationType.InternalBase;
			}

			if (value == EyetrackerIntegrationTypePeripheral)
			{
				return EyeTrackerIntegrationType.Peripheral;
			}

		    if (value == EyetrackerIntegrationTypeExternalDisplay)
		    {
			    return EyeTrackerIntegrationType.ExternalDisplay;
		    }

		    if (value == EyetrackerIntegrationTypeHeadMounted)
		    {
			    return EyeTrackerIntegrationType.HeadMountedDisplay;
		    }

			// Any other text, including different casing or surrounding spaces such as "hmd" or "
			// Peripheral", falls through to Unknown.
			return EyeTrackerIntegrationType.Unknown;

		}

	}
}
