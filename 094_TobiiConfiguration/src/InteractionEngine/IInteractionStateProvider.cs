using System.Collections.Generic;
using Tobii.Configuration.Common.Calibration;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Config;
using TrackedEyes = Tobii.Configuration.Common.Calibration.TrackedEyes;

namespace Tobii.Configuration.InteractionEngine
{
    /// <summary>
    /// Interface for getting external states from interaction engine
    /// </summary>
    public interface IInteractionStateProvider
    {

        /// <summary>
        /// Try get the current display size from engine
        /// </summary>
        /// <param name="displaySize"></param>
        /// <returns></returns>
        bool TryGetDisplaySize(out Size displaySize);

        /// <summary>
        /// Try get the eye tracker generation from engine
        /// </summary>
        /// <param name="generation"></param>
        /// <returns></returns>
        bool TryGetEyeTrackerGeneration(out string generation);

        /// <summary>
        /// Try get the tracker integration type from the engine
        /// </summary>
        /// <param name="integrationType"></param>
        /// <returns></returns>
        bool TryGetEyeTrackerIntegrationType(out EyeTrackerIntegrationType integrationType);

        /// <summary>
        /// Try get current active url from engine
        /// </summary>
        /// <param name="eyeTrackerUrl"></param>
        /// <returns></returns>
        bool TryGetEyeTrackerUrl(out EyeTrackerUrl eyeTrackerUrl);

        /// <summary>
        /// Try get current eye tracking configuration status from engine
        /// </summary>
        /// <param name="configurationStatus"></param>
        /// <returns></returns>
        bool TryGetEyeTrackingConfigurationStatus(out EyeTrackingConfigurationStatus configurationStatus);

        /// <summary>
        /// Try get the previously stored physical monitor instance id based on the eye tracker that is connected at the time when this method is called.
        /// </summary>
        /// <param name="eyeTrackerUrl"></param>
        /// <param name="monitorId"></param>
        /// <returns></returns>
        bool TryGetPersistedMonitorInstanceId(EyeTrackerUrl eyeTrackerUrl, out string monitorId);

        /// <summary>
        /// Try to get a list of all configured profiles from engine
        /// </summary>
        /// <param name="profiles"></param>
        /// <returns></returns>
        bool TryGetProfiles(out List<string> profiles);

        /// <summary>
        /// Try get the name of current selected profile and currently selected tracked eyes.
        /// </summary>
        /// <param name="profileName"></param>
        /// <param name="trackedEyes"></param>
        /// <returns></returns>
        bool TryGetProfileData(out string profileName, out TrackedEyes trackedEyes);

        /// <summary>
        /// Try get current screen bounds from engine
        /// </summary>
        /// <param name="screenBounds"></param>
        /// <returns></returns>
        bool TryGetScreenBounds(out Rectangle screenBounds);
    }
}
