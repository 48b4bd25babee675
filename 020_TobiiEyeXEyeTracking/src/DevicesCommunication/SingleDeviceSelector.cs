/*
 * Picks one tracker by sorting a copy of the available trackers with a chain of tie-breakers and
 * taking the first, or null when none are available. A comparison moves to the next rule only when
 * both trackers agree on the current one. The order is: simulators, then platform drivers, then
 * the last connected tracker, then gaze-plus-presence trackers, then presence trackers, then
 * licensed over NoLicense, and finally the ordinal order of the URI strings.
 */
namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Tobii.EyeX.Config;

    using EyeTracking.StateComponents;

    internal class SingleDeviceSelector : ISingleDeviceSelector
    {
        public SingleDeviceSelector()
        {
        }

        public ITrackerComponent SelectDevice(IEnumerable<ITrackerComponent> availableTrackers, Uri lastConnectedTrackerUri)
        {
            // Copies the input so that sorting leaves the caller's sequence untouched.
            var sortedByPriority = new List<ITrackerComponent>(availableTrackers);

            sortedByPriority.Sort(
                (a, b) =>
                    {
                        var isAVirtualDevice = a.IsSimulator;
                        var isBVirtualDevice = b.IsSimulator;

                        // Simulated devices come first, so a simulator wins even over the last
                        // connected tracker.
                        if (isAVirtualDevice && !isBVirtualDevice)
                        {
                            return -1;
                        }
                        else if (!isAVirtualDevice && isBVirtualDevice)
                        {
                            return 1;
                        }

                        // Both PlatformDriver and PlatformDriverOs count as platform drivers.
                        var isAPlatformDriver = a.IntegrationType == EyeTrackerIntegrationType.PlatformDriver || a.IntegrationType == EyeTrackerIntegrationType.PlatformDriverOs;
                        var isBPlatformDriver = b.IntegrationType == EyeTrackerIntegrationType.PlatformDriver || b.IntegrationType == EyeTrackerIntegrationType.PlatformDriverOs;

                        if (isAPlatformDriver && !isBPlatformDriver)
                        {
                            return -1;
                        }
                        else if (!isAPlatformDriver && isBPlatformDriver)
                        {
                            return 1;
                        }

                        // A null lastConnectedTrackerUri matches no tracker, so this rule then
                        // never decides.
                        var isALastConnectedTracker = a.Uri.Equals(lastConnectedTrackerUri);
                        var isBLastConnectedTracker = b.Uri.Equals(lastConnectedTrackerUri);

                        if (isALastConnectedTracker && !isBLastConnectedTracker)
                        {
                            return -1;
                        }
                        else if (!isALastConnectedTracker && isBLastConnectedTracker)
                        {
                            return 1;
                        }

                        // Example: two real, non-driver trackers, neither last connected, one
                        // licensed with gaze only and one NoLicense with gaze and presence. The
                        // second wins here, because the license is checked only after stream
                        // support.
                        var isGazeAndPresenceTracker = a.SupportedStreamTypes.Contains(StreamTypeId.Gaze)
                                                       && a.SupportedStreamTypes.Contains(StreamTypeId.Presence);
                        var isBGazeAndPresenceTracker = b.SupportedStreamTypes.Contains(StreamTypeId.Gaze)
                                                       && b.SupportedStreamTypes.Contains(StreamTypeId.Presence);

                        if (isGazeAndPresenceTracker && !isBGazeAndPresenceTracker)
                        {
                            return -1;
                        }
                        else if (!isGazeAndPresenceTracker && isBGazeAndPresenceTracker)
                        {
                            return 1;
                        }

                        // Reached only when both or neither support gaze plus presence; presence
                        // alone still ranks above none.
                        var isPresenceTracker = a.SupportedStreamTypes.Contains(StreamTypeId.Presence);
                        var isBPresenceTracker = b.SupportedStreamTypes.Contains(StreamTypeId.Presence);

                        if (isPresenceTracker && !isBPresenceTracker)
                        {
                            return -1;
                        }
                        else if (!isPresenceTracker && isBPresenceTracker)
                        {
                            return 1;
                        }

                        // The test runs the other way round here: a tracker that is not NoLicense
                        // comes first.
                        var hasNoLicense = a.IntegrationType == EyeTrackerIntegrationType.NoLicense;
                        var bHasNoLicense = b.IntegrationType == EyeTrackerIntegrationType.NoLicense;

                        if (!hasNoLicense && bHasNoLicense)
                        {
                            return -1;
                        }
                        else if (hasNoLicense && !bHasNoLicense)
                        {
                            return 1;
                        }

                        var uri1 = a.Uri;
                        var uri2 = b.Uri;

                        // Final ordinal tie-break, for example "a" before "b". It makes the pick
                        // independent of input order whenever the URIs differ.
                        return string.CompareOrdinal(uri1.OriginalString, uri2?.OriginalString);
                    });

            // FirstOrDefault gives null for an empty input.
            ITrackerComponent result = sortedByPriority.FirstOrDefault();

            return result;
        }
    }
}
