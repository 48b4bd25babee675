using System.Collections.Generic;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.EyeX.Config;
using Tobii.Tech.NETCommon.Mathematics;
using TrackedEyes = Tobii.Configuration.Common.Calibration.TrackedEyes;

namespace Tobii.Configuration.InteractionEngine
{
    /// <summary>
    /// The state of the connected eye tracker, its display and the user profiles.
    /// </summary>
    public interface IDeviceStateProvider
    {
        bool TryGetProfiles(out List<string> profiles);

        bool TryGetProfileData(out string profileName, out TrackedEyes trackedEyes);

        bool TryGetEyeTrackerUrl(out EyeTrackerUrl eyeTrackerUrl);

        bool TryGetEyeTrackingConfigurationStatus(out ConfigurationStatus configurationStatus);

        bool TryGetEyeTrackerGeneration(out string generation);

        bool TryGetEyeTrackerIntegrationType(out EyeTrackerIntegrationType integrationType);

        bool TryGetScreenBounds(out Rectangle screenBounds);

        bool TryGetPersistedMonitorInstanceId(EyeTrackerUrl eyeTrackerUrl, out string monitorId);

        bool TryGetDisplaySize(out Size displaySize);
    }
}
