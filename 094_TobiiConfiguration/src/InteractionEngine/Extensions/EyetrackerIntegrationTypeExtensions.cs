using Tobii.Tech.NETCommon.TrackingDevice.Config;

namespace Tobii.Configuration.InteractionEngine.Extensions
{
    public static class EyetrackerIntegrationTypeExtensions
    {
	    private const string EyetrackerIntegrationTypePeripheral = "Peripheral";
	    private const string EyetrackerIntegrationTypeInternalBase = "Internal_base";
	    private const string EyetrackerIntegrationTypeInternalDisplay = "Internal_display";
	    private const string EyetrackerIntegrationTypeExternalDisplay = "External_display";
	    private const string EyetrackerIntegrationTypeHeadMounted = "HMD";

		/// <summary>
		/// Case-sensitive exact match. Null, empty and unknown strings all give None.
		/// </summary>
		public static EyeTrackerIntegrationType ToEyeTrackerIntegrationType(this string value)
        {
			if (string.IsNullOrEmpty(value))
			{
				return EyeTrackerIntegrationType.None;
			}

			if (value == EyetrackerIntegrationTypeInternalDisplay)
			{
				return EyeTrackerIntegrationType.IntegratedDisplay;
			}

			if (value == EyetrackerIntegrationTypeInternalBase)
			{
				return EyeTrackerIntegrationType.IntegratedKeyboard;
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
			    return EyeTrackerIntegrationType.HMD;
		    }

			return EyeTrackerIntegrationType.None;

		}

	}
}
