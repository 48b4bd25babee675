/*
 * Translates an eye-tracking device status into an icon state, and an icon state into an icon
 * resource name plus tooltip text. The feature calls GetStateBy and then GetIconInfoFor to pick
 * what the notification-area icon shows. Both lookups are plain dictionary indexers, so an
 * unmapped value throws KeyNotFoundException instead of falling back to a default.
 */
using System.Collections.Generic;
using Tobii.EyeX.Interaction.UI.Common.Localization;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Modules.NotificationArea.ExperienceNotifyIcon
{
	public static class ExperienceNotifyIconStateMapper
	{
		public static string IconNameProcess = "Progress";
		public static string IconNameGetStarted = "GetStarted";
		public static string IconNameDisabled = "Disabled";
		public static string IconNameEnabled = "Enabled";

		/// <summary>
		/// Several states share one image: Configuring and Initializing both use the Progress name,
		/// and Disconnected, Error, InvalidConfiguration and TrackingPaused all use Disabled. Only
		/// the tooltip tells these states apart. Each tooltip string is read from LanguageResources
		/// once, when the static dictionary is initialized on first use of the class, and is stored
		/// from then on.
		/// </summary>
		private static readonly Dictionary<ExperienceNotifyIconState, (string iconName, string iconText)> IconInfoByState =
			new Dictionary<ExperienceNotifyIconState, (string, string)>
			{
				{ ExperienceNotifyIconState.GetStarted, (IconNameGetStarted, LanguageResources.NotificationAreaIcon_Tooltip_GetStarted) },
				{ ExperienceNotifyIconState.Configuring, (IconNameProcess, LanguageResources.NotificationAreaIcon_Tooltip_Configuring) },
				{ ExperienceNotifyIconState.Disconnected, (IconNameDisabled, LanguageResources.NotificationAreaIcon_Tooltip_Disconnected) },
				{ ExperienceNotifyIconState.Error, (IconNameDisabled, LanguageResources.NotificationAreaIcon_Tooltip_Error) },
				{ ExperienceNotifyIconState.Initializing, (IconNameProcess, LanguageResources.NotificationAreaIcon_Tooltip_Initializing) },
				{ ExperienceNotifyIconState.InvalidConfiguration, (IconNameDisabled, LanguageResources.NotificationAreaIcon_Tooltip_InvalidConfiguration) },
				{ ExperienceNotifyIconState.Tracking, (IconNameEnabled, LanguageResources.NotificationAreaIcon_Tooltip_Tracking) },
				{ ExperienceNotifyIconState.TrackingPaused, (IconNameDisabled, LanguageResources.NotificationAreaIcon_Tooltip_TrackingPaused) }
			};

		/// <summary>
		/// NotAvailable shows as Disconnected; ConnectionError and TrackingUnavailable show as
		/// Error. A status missing from this table makes GetStateBy throw KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<EyeTrackingDeviceStatus, ExperienceNotifyIconState> DeviceStatusToNotificationAreaIconState =
			new Dictionary<EyeTrackingDeviceStatus, ExperienceNotifyIconState>
			{
				{ EyeTrackingDeviceStatus.Configuring, ExperienceNotifyIconState.Configuring },
				{ EyeTrackingDeviceStatus.DeviceNotConnected, ExperienceNotifyIconState.Disconnected },
				{ EyeTrackingDeviceStatus.NotAvailable, ExperienceNotifyIconState.Disconnected },
				{ EyeTrackingDeviceStatus.UnknownError, ExperienceNotifyIconState.Error },
				{ EyeTrackingDeviceStatus.ConnectionError, ExperienceNotifyIconState.Error },
				{ EyeTrackingDeviceStatus.TrackingUnavailable, ExperienceNotifyIconState.Error },
				{ EyeTrackingDeviceStatus.Initializing, ExperienceNotifyIconState.Initializing },
				{ EyeTrackingDeviceStatus.InvalidConfiguration, ExperienceNotifyIconState.InvalidConfiguration },
				{ EyeTrackingDeviceStatus.Tracking, ExperienceNotifyIconState.Tracking },
				{ EyeTrackingDeviceStatus.TrackingPaused, ExperienceNotifyIconState.TrackingPaused }
			};

		/// <summary>
		/// Example: Tracking returns ("Enabled", the Tracking tooltip). GetStarted returns
		/// ("GetStarted", its tooltip). A state with no entry in IconInfoByState throws.
		/// </summary>
		public static (string iconName, string iconText) GetIconInfoFor(ExperienceNotifyIconState state)
		{
			return IconInfoByState[state];	
		}

		/// <summary>
		/// Combined with GetIconInfoFor, a status of DeviceNotConnected gives Disconnected, which
		/// shows the "Disabled" icon with the Disconnected tooltip.
		/// </summary>
		public static ExperienceNotifyIconState GetStateBy(EyeTrackingDeviceStatus eyeTrackingDeviceStatus)
		{
			return DeviceStatusToNotificationAreaIconState[eyeTrackingDeviceStatus];
		}
	}
}
