/*
 * Declares a contract that exposes three device capability values (currently available, currently
 * enabled and highest ever connected), each paired with an event raised when it changes.
 */
namespace Tobii.EyeX.Interaction.Foundation.Device
{
    using System;
    using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

    public interface ITrackingDeviceCapabilityProvider
    {
        event EventHandler AvailableCapabilityChanged;
        event EventHandler EnabledCapabilityChanged;
        event EventHandler HighestEverCapabilityChanged;
        DeviceCapability AvailableDeviceCapability { get; }
        DeviceCapability EnabledDeviceCapability { get; }
        DeviceCapability HighestEverConnectedDeviceCapability { get; }
    }
}
