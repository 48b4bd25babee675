/*
 * Describes one discovered eye tracker and wraps a set of them as event data for device-list
 * changes. Two descriptors are equal when their Url strings are equal, whatever their model,
 * streams or integration type. The hash comes from Url alone, which keeps it consistent with that
 * equality.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Config;
using Tobii.StreamEngine.Net;

namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    public class DeviceDescriptorsEventArgs : EventArgs
    {
        public DeviceDescriptorsEventArgs(IEnumerable<DeviceDescriptor> descriptors)
        {
            this.DeviceDescriptors = descriptors;
        }

        public IEnumerable<DeviceDescriptor> DeviceDescriptors { get; set; }
    }

    public struct DeviceDescriptor : IEquatable<DeviceDescriptor>
    {
        public string Url;
        public DeviceInfo DeviceInfo;
        public IEnumerable<StreamTypeId> StreamTypeIds;
        public EyeTrackerIntegrationType IntegrationType;

        public bool Equals(DeviceDescriptor other)
        {
            return this.Url.Equals(other.Url);
        }

        public override int GetHashCode()
        {
            var hashCode = this.Url.GetHashCode();
            return hashCode;
        }
    }
}
