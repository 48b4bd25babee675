/*
 * Pauses or resumes every plugged-in tracker registered as a composed tracker component by opening
 * a short-lived connection to each and sending Pause or Resume. ToggleDevices walks the components
 * and reports whether the caller should refresh the device set. A refresh is requested after a
 * long run of connection failures or after recovering from them. When the pause/resume feature
 * flag is off, no tracker is contacted and the result is false. Retries sleep on the calling
 * thread.
 */
using System;
using Tobii.EyeX.EyeTracking.StateComponents;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Registry.Driver;
using System.Linq;
using System.Threading;

namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    public class EyeTrackerToggle : IEyeTrackerToggle
    {
        private readonly IStateManager _stateManager;
        private readonly IStateComponentManager _stateComponentManager;
        private readonly IDriverAccountProvider _driverAccountProvider;

        /// <summary>
        /// Read once in the constructor; later changes to the feature state are not seen by this
        /// instance.
        /// </summary>
        private readonly bool _isPauseResumeTrackerFeatureEnabled;

        private const string TrackerComponentPath = "component.composed.tracker";

        public EyeTrackerToggle(IStateManager stateManager, IStateComponentManager stateComponentManager,
            IDriverAccountProvider driverAccountProvider)
        {
            _stateManager = stateManager;
            _stateComponentManager = stateComponentManager;
            _driverAccountProvider = driverAccountProvider;

            _isPauseResumeTrackerFeatureEnabled =
                _stateManager.GetStateValueOrFallback("features.pauseresumetracker.enabled", false);
        }

        /// <summary>
        /// Any exception, including a component that fails the cast to TrackerComponent, silently
        /// ends the walk and returns the flag as gathered so far.
        /// </summary>
        public bool ToggleDevices(bool eyeTrackingEnabled)
        {
            bool needToRefreshDeviceSet = false;

            try
            {
                var trackers = _stateComponentManager.GetComposedComponents(TrackerComponentPath)
                    .Cast<TrackerComponent>();
                foreach (var tracker in trackers)
                {
                    // The call comes before the ||, so every plugged-in tracker is toggled even
                    // after one has asked for a refresh; swapping the operands would skip the
                    // rest.
                    if (tracker.IsPluggedIn)
                    {
                        // It should be sufficient to refresh the set just once, so use the Or option
                        needToRefreshDeviceSet = CreateToggleAndDisposeDevice(tracker.Uri, eyeTrackingEnabled) ||
                                                 needToRefreshDeviceSet;
                    }
                }
            }
            catch (Exception) { }

            return needToRefreshDeviceSet;
        }

        /// <summary>
        /// Returns true when the caller should refresh the device set. Retry trace: the first
        /// ConnectionFailed sets numRetries to 15, and each further failure lowers it by one, with
        /// a 5 s sleep and a reconnect in between. After 16 consecutive failures, about 75 s of
        /// sleeping, it gives up and returns true. Any other result after at least one retry also
        /// returns true; without an earlier failure the loop runs once and returns false.
        /// </summary>
        private bool CreateToggleAndDisposeDevice(Uri trackerUri, bool eyeTrackingEnabled)
        {
            if (!_isPauseResumeTrackerFeatureEnabled)
            {
                return false;
            }

            var configurableEyeTracker = new ConfigurableEyeTracker(trackerUri, _driverAccountProvider);

            var numRetries = 0;
            try
            {
                EyeXInternalErrorCode result;
                do
                {
                    // Connect runs on every pass. Resume or Pause is sent only after a successful
                    // connect, and its result replaces the connect result for the checks below.
                    result = configurableEyeTracker.Connect();
                    if (result == EyeXInternalErrorCode.Success)
                    {
                        if (eyeTrackingEnabled)
                        {
                            this.LogInfo("Resuming tracker tracker, uri: " +
                                          configurableEyeTracker.Uri.OriginalString);
                            result = configurableEyeTracker.Resume();
                        }
                        else
                        {
                            this.LogInfo("Pausing tracker tracker, uri: " +
                                          configurableEyeTracker.Uri.OriginalString);
                            result = configurableEyeTracker.Pause();
                        }
                    }

                    if (result == EyeXInternalErrorCode.ConnectionFailed)
                    {
                        // We encountered a connection error: retry at low intervals before giving up
                        numRetries = numRetries == 0 ? 15 : numRetries - 1;
                        if (numRetries > 0)
                        {
                            this.LogInfo($"Failed to toggle device. Will retry connection in {5} seconds. {numRetries} retries left.");
                            Thread.Sleep(TimeSpan.FromSeconds(5));
                            configurableEyeTracker.Reconnect();
                        }
                        else
                        {
                            this.LogWarning("FATAL connection error! Will stop trying. Will instead reset set of devices in an attempt to recover.");
                            return true;
                        }
                    }
                    else
                    {
                        // No longer trying to reconnect, but had been previously: Reset device set
                        if (numRetries > 0)
                        {
                            this.LogInfo("Reconnection recovered - refreshing set of devices.");
                            return true;
                        }
                    }
                } while (numRetries > 0);
            }
            catch (Exception e)
            {
                // Exceptions are logged at debug level and lead to false, so no refresh is
                // requested.
                this.LogDebug("Failed to toggle device, reason: " + e.Message, e);
            }
            finally
            {
                // The tracker is disposed on every exit, including the early returns inside the
                // loop.
                configurableEyeTracker.Dispose();
            }

            return false;
        }
    }
}
