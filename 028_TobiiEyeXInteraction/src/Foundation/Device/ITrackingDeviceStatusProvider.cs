using System;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Foundation.Device
{
    /// <summary>
    /// The eye tracking device status and enabled state, null while unknown.
    /// </summary>
    public interface ITrackingDeviceStatusProvider
    {
        event EventHandler EyeTrackingDeviceStatusChanged;

        event EventHandler EyeTrackingEnabledStateChanged;

        EyeTrackingDeviceStatus? EyeTrackingDeviceStatus { get; }

        bool? EyeTrackingEnabledState { get; }
    }
}
