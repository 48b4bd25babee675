using System;
using System.Collections.Generic;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Device
{
    /// <summary>
    /// The USB devices present on the machine, by vendor and product id.
    /// </summary>
    public interface IDeviceDiscovery
    {
        /// <summary>
        /// Looks again; true if any device was added or removed.
        /// </summary>
        bool Refresh();

        bool FindDevice(DeviceIdentifier deviceIdentifier);
    }

    /// <summary>
    /// One vendor's lighting SDK with the devices it found.
    /// </summary>
    internal interface ILedApiAbstraction
    {
        ushort VendorId { get; }

        bool IsSupported();

        bool IsInitialized { get; }

        void Initialize(LedControlConfiguration configuration, IDeviceDiscovery deviceDiscoveryProvider);

        void Release();

        IReadOnlyList<ILedDevice> Devices { get; }

        TimeSpan UpdateInterval { get; set; }

        TimeSpan UpdateIntervalHint { get; }

        bool RequestUpdate();
    }
}
