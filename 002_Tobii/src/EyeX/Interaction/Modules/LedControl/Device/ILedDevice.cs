using System.Collections.Generic;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Device
{
    /// <summary>
    /// Genericized LED device representation.
    /// </summary>
    internal interface ILedDevice : IInvalidatable
    {
        /// <summary>
        /// Vendor specified device identifier (or -1 if not acuired).
        /// </summary>
        uint VendorApiSpecificDeviceId { get; }

        /// <summary>
        /// Device description.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Global <see cref="Led"/> properties like location, illumination method, color depth per channel...
        /// </summary>
        LedDeviceProperty Property { get; }

        /// <summary>
        /// <see cref="Led"/> list. 
        /// </summary>
        IReadOnlyList<Led> Leds { get; }

        /// <summary>
        /// Device state.
        /// </summary>
        bool Invalidated { get; }
    }
}
