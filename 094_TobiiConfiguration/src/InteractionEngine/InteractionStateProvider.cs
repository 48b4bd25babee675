/*
 * Reads single values from the interaction engine's state tree and turns them into configuration
 * types, implementing IInteractionStateProvider. Each Try method looks up a fixed state path
 * through the shared context, fills its out value and returns whether a usable value was found.
 * Each catches any exception from its read, logs it at info level and returns false with a
 * fallback out value. Most reads use GetState, but the monitor id read uses GetStateAsync and
 * blocks on it.
 */
using System;
using System.Collections.Generic;
using Tobii.Configuration.Common.Calibration;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.InteractionEngine.Extensions;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Config;
using TrackedEyes = Tobii.Configuration.Common.Calibration.TrackedEyes;

namespace Tobii.Configuration.InteractionEngine
{
    public class InteractionStateProvider : IInteractionStateProvider
    {
        private readonly Interaction.Model.IContext _context;

        public InteractionStateProvider(Interaction.Model.IContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Starts with an empty list, so a failed read or a null sequence leaves the caller an
        /// empty list rather than null; a copy of the engine's sequence replaces it only when the
        /// read succeeds.
        /// </summary>
        public bool TryGetProfiles(out List<string> profiles)
        {
            profiles = new List<string>();
            try
            {
                if (!_context.GetState("eyeTracking.profiles").TryGetStateValueAsEnumerable(out IEnumerable<string> profilesString, "eyeTracking.profiles"))
                {
                    return false;
                }

                profiles = new List<string>(profilesString);

                return true;
            }
            catch (Exception e)
            {
                this.LogInfo($"Failed to get list of profiles", e);
                return false;
            }
        }

        /// <summary>
        /// Reads the name first and stops with false on a null or empty name. If the tracked-eyes
        /// value then fails to map, ToConfigTrackedEyes throws and the catch returns false, yet
        /// profileName keeps the name already read while trackedEyes stays at its default.
        /// </summary>
        public bool TryGetProfileData(out string profileName, out TrackedEyes trackedEyes)
        {
            profileName = "";
            trackedEyes = default(TrackedEyes);

            try
            {
                var profileNameStatePath = "eyeTracking.currentprofile.name";
                var trackedEyesStatePath = "eyeTracking.currentprofile.trackedeyes";
                profileName = _context.GetState(profileNameStatePath).GetStateValueOrDefault<string>(profileNameStatePath);
                if (string.IsNullOrEmpty(profileName))
                {
                    return false;
                }
                var trackedEyesFromEngine = _context.GetState(trackedEyesStatePath).GetStateValueOrDefault<Interaction.Framework.TrackedEyes>(trackedEyesStatePath);
                trackedEyes = trackedEyesFromEngine.ToConfigTrackedEyes();
                return true;
            }
            catch (Exception e)
            {
                this.LogInfo($"Failed to get profile name or tracked eyes", e);
                return false;
            }
        }

        /// <summary>
        /// Returns true whenever the read does not throw: a missing value becomes an EyeTrackerUrl
        /// built from an empty string, and the URL is null only after an exception.
        /// </summary>
        public bool TryGetEyeTrackerUrl(out EyeTrackerUrl eyeTrackerUrl)
        {
            try
            {
                var urlStatePath = "eyeTracking.info.url";
                var currentValue = _context.GetState(urlStatePath).GetStateValueOrDefault<string>(urlStatePath);
                eyeTrackerUrl = new EyeTrackerUrl(currentValue ?? "");
                return true;
            }
            catch (Exception e)
            {
                eyeTrackerUrl = null;
                this.LogInfo($"Failed to get eye tracker url ", e);
                return false;
            }
        }

        public bool TryGetEyeTrackingConfigurationStatus(out EyeTrackingConfigurationStatus configurationStatus)
        {
            try
            {
                var configurationStatusPath = "eyeTracking.configurationStatus";
                configurationStatus = _context.GetState(configurationStatusPath).GetStateValueOrDefault<EyeTrackingConfigurationStatus>(configurationStatusPath);
                // Succeeds only when the status differs from the enum's default member, so a
                // missing state and a status equal to that member both give false.
                return configurationStatus != default(EyeTrackingConfigurationStatus);
            }
            catch (Exception e)
            {
                configurationStatus = default(EyeTrackingConfigurationStatus);
                this.LogInfo($"Failed to get eye tracking configuration status", e);
                return false;
            }
        }

        /// <summary>
        /// Succeeds when a non-empty generation string is read; after an exception the out value is
        /// an empty string rather than null.
        /// </summary>
        public bool TryGetEyeTrackerGeneration(out string generation)
        {
            try
            {
                var generationPath = "eyeTracking.info.generation";
                generation = _context.GetState(generationPath).GetStateValueOrDefault<string>(generationPath);
                return !string.IsNullOrEmpty(generation) && !string.IsNullOrEmpty(generation);
            }
            catch (Exception e)
            {
                generation = "";
                this.LogInfo($"Failed to get eye tracker generation", e);
                return false;
            }
        }

        public bool TryGetEyeTrackerIntegrationType(out EyeTrackerIntegrationType integrationType)
        {
            try
            {
                var integrationTypePath = "eyeTracking.info.integrationtype";
                var integrationTypeFromEngine = _context.GetState(integrationTypePath).GetStateValueOrDefault<string>(integrationTypePath);
                // The engine reports the integration type as a string that
                // ToEyeTrackerIntegrationType converts, and a result of Unknown counts as failure
                // even without an exception.
                integrationType = integrationTypeFromEngine.ToEyeTrackerIntegrationType();
                return integrationType != EyeTrackerIntegrationType.Unknown;
            }
            catch (Exception e)
            {
                integrationType = EyeTrackerIntegrationType.Unknown;
                this.LogInfo($"Failed to get eye tracker integration type", e);
                return false;
            }
        }

        public bool TryGetScreenBounds(out Rectangle screenBounds)
        {
            try
            {
                var screenBoundsPath = "eyeTracking.screenBounds";
                var screenBoundsInteger = _context.GetState(screenBoundsPath).GetStateValueOrDefault<Rectangle>(screenBoundsPath);
                // The fields are copied one by one into a new Rectangle, and a rectangle equal to
                // default(Rectangle), such as 0,0,0,0, is reported as not found.
                screenBounds = new Rectangle(screenBoundsInteger.X, screenBoundsInteger.Y,
                    screenBoundsInteger.Width, screenBoundsInteger.Height);
                return !screenBounds.Equals(default(Rectangle));
            }
            catch (Exception e)
            {
                screenBounds = default(Rectangle);
                this.LogInfo($"Failed to get screen bounds ", e);
                return false;
            }
        }

        public bool TryGetPersistedMonitorInstanceId(EyeTrackerUrl eyeTrackerUrl, out string monitorId)
        {
            try
            {
                // The triple braces emit literal braces around the URL's string form, so a URL
                // written as abc gives the path
                // {abc}.component.tracker.trackingSpaces.mappings.primary.
                var statePath = $"{{{eyeTrackerUrl}}}.component.tracker.trackingSpaces.mappings.primary";
                // Result blocks the calling thread until the engine answers; a failure surfaces as
                // an AggregateException whose inner exception can carry the engine's ResultCode.
                var stateBag = _context.GetStateAsync(statePath).Result;

                monitorId = stateBag.GetStateValueOrDefault<string>(statePath) ?? "";
                return !string.IsNullOrEmpty(monitorId);
            }
            catch (Exception e)
            {
                monitorId = "";

                // TryGetInteractionApiResultcode checks the exception and its direct inner
                // exception, which reaches the wrapped engine exception; NotFound means no id was
                // stored and is logged without the exception.
                if (e.TryGetInteractionApiResultcode(out ResultCode resultCode) && resultCode == ResultCode.NotFound)
                {
                    this.LogInfo($"No stored physical monitor id in engine for url {eyeTrackerUrl}");
                }
                else
                {
                    this.LogInfo($"Failed to get physical monitor id from engine for url {eyeTrackerUrl}", e);
                }

                return false;
            }
        }

        public bool TryGetDisplaySize(out Size displaySize)
        {
            try
            {
                var displaySizePath = "eyeTracking.displaySize";
                // A size equal to default(Size) counts as absent.
                displaySize = _context.GetState(displaySizePath).GetStateValueOrDefault<Size>(displaySizePath);
                return !displaySize.Equals(default(Size));
            }
            catch (Exception e)
            {
                displaySize = default(Size);
                this.LogInfo($"Failed to get display size", e);
                return false;
            }
        }
    }
}
