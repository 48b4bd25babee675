/*
 * Creates presence devices for a device Uri, optionally passing a stream-engine tracker factory on
 * to PresenceDevice, and exports itself to MEF under the IPresenceDeviceFactory contract.
 */
using System;
using System.ComponentModel.Composition;
using ComposablePartExport = System.ComponentModel.Composition.ExportAttribute;

namespace Tobii.EyeX.EyeTracking
{
    // This class is an IPresenceDevice factory
    using DevicesCommunication;

    /// <summary>
    /// With a Shared policy MEF hands out one instance per container; the static Instance below is
    /// a separate object for callers outside composition.
    /// </summary>
    [ComposablePartExport(typeof(IPresenceDeviceFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DefaultPresenceDeviceFactory : IPresenceDeviceFactory
    {
        public IPresenceDevice Create(Uri uri)
        {
            return new PresenceDevice(uri);
        }

        public IPresenceDevice Create(Uri uri, IStreamEngineEyeTrackerFactory streamEngineEyeTrackerFactory)
        {
            return new PresenceDevice(uri, streamEngineEyeTrackerFactory);
        }

        public static readonly IPresenceDeviceFactory Instance = new DefaultPresenceDeviceFactory();
    }
}
