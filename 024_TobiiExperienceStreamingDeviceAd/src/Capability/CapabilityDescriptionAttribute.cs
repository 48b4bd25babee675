using System;

namespace Tobii.Experience.Streaming.DeviceAdapter.Capability
{
    /// <summary>
    /// Describes a capability and names the DeviceCapability it stands for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CapabilityDescriptionAttribute : Attribute
    {
        public string Description { get; set; }
        public DeviceCapability StateDevice { get; set; }
    }
}
