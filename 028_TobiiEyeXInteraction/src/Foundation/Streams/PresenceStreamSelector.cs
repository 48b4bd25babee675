/*
 * Chooses which device streams feed the privacy presence features, recomputing the choice from
 * current capabilities and settings each time PrivacyStreams is read. When presence is available,
 * blur screen is on and high privacy is both available and enabled, the high privacy mode decides:
 * mode 0 takes Presence, and mode 1 defers to the screen check with presence treated as available.
 * Otherwise the screen check gets the real presence availability. The screen check picks Presence
 * only when presence is available and there is more than one display device, and UserPresence in
 * every other case. AmbientLightLevel is appended whenever the device reports that capability.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Api.StreamSelectors;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using ConstraintAttributes = Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Configuration.Presence;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Foundation.Streams
{
    public sealed class PresenceStreamSelector : IPrivacyPresenceStreamSelector
    {
        private readonly ITrackingDeviceCapabilityProvider _trackingDeviceCapabilityProvider;
        private readonly IAvailabilityControllerExtensionsWrapper _availabilityController;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly IUserSettings _userSettings;

        /// <summary>
        /// Evaluated on every read, so each access logs again and returns a new list built from the
        /// current settings.
        /// </summary>
        public List<StreamType> PrivacyStreams => SelectPrivacyStreams();

        public PresenceStreamSelector(
            ITrackingDeviceCapabilityProvider trackingDeviceCapabilityProvider,
            IAvailabilityControllerExtensionsWrapper availabilityController,
            IEyeTrackingScreenProvider eyeTrackingScreenProvider,
            IUserSettings userSettings)
        {
            _trackingDeviceCapabilityProvider = trackingDeviceCapabilityProvider;
            _availabilityController = availabilityController;
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _userSettings = userSettings;
        }

        private List<StreamType> SelectPrivacyStreams()
        {
            var presenceStreams = new List<StreamType>();

            var presenceAvailable = _trackingDeviceCapabilityProvider.AvailableDeviceCapability.HasFlag(ConstraintAttributes.DeviceCapability.Presence);
            var blurScreenOption = _userSettings.Security.BlurScreen.Enabled;
            var highPrivacyAvailable = _availabilityController.IsEnabled<HighPrivacyModeSettings>();
            var highPrivacyOption = _userSettings.Security.BlurScreen.HighPrivacyMode.Enabled;
            var highPrivacyMode = _userSettings.Security.BlurScreen.HighPrivacyMode.Mode;

            this.LogInfo($"Presence availability: {presenceAvailable}");
            this.LogInfo($"Blur screen option: {blurScreenOption}");
            this.LogInfo($"High privacy available: {highPrivacyAvailable}");
            this.LogInfo($"High privacy option: {highPrivacyOption}");
            this.LogInfo($"High privacy mode: {highPrivacyMode}");

            // All four conditions must hold; if any one fails, the else branch runs even when a
            // high privacy mode is set.
            if (presenceAvailable && blurScreenOption && highPrivacyAvailable && highPrivacyOption)
            {
                switch (highPrivacyMode)
                {
                    case 0:
                        this.LogInfo("High Privacy is Normal, selecting presence");
                        presenceStreams.Add(StreamType.Presence);
                        break;
                    case 1:
                        this.LogInfo("High Privacy is High");
                        // Presence availability is already known to be true inside this branch, so
                        // mode 1 gives the same result as the no-high-privacy path with presence
                        // present.
                        presenceStreams.Add(SubscribeToPresenceBasedOnScreen(true));
                        break;
                    default:
                        // An unknown mode adds no presence stream, so the list may hold only
                        // AmbientLightLevel or be empty.
                        this.LogError($"Unidentified high privacy mode setting value '{highPrivacyMode}'");
                        break;
                }
            }
            else
            {
                this.LogInfo("No high privacy");
                presenceStreams.Add(SubscribeToPresenceBasedOnScreen(presenceAvailable));
            }

            // Ambient light is checked independently of every privacy setting.
            if (_trackingDeviceCapabilityProvider.AvailableDeviceCapability.HasFlag(ConstraintAttributes.DeviceCapability.AmbientLightLevel))
            {
                presenceStreams.Add(StreamType.AmbientLightLevel);
            }

            return presenceStreams;
        }

        private StreamType SubscribeToPresenceBasedOnScreen(bool presenceAvailable)
        {
            if (presenceAvailable)
            {
                int deviceCount = _eyeTrackingScreenProvider.Current.DisplayDevices.Count();
                // Example: with presence available, two display devices give Presence and one
                // gives UserPresence; without presence, the count is never taken and the result is
                // UserPresence.
                if (deviceCount > 1)
                {
                    this.LogInfo("Multiple monitors connected, selecting presence");
                    return StreamType.Presence;
                }
            }

            this.LogInfo("Single monitor connected or presence not available, selecting user presence");
            return StreamType.UserPresence;
        }
    }
}
