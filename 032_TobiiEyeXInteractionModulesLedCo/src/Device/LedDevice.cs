/*
 * Represents one device of a back end. The constructor checks that the property flags name at most
 * one device type and at most one physical mapping, and makes itself the parent of each of its
 * LEDs. Invalidation passes up to the parent on the first Invalidate after construction or after
 * ClearInvalidationFlags. Later calls only keep the flag set.
 */
using System;
using System.Collections.Generic;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Device
{
    internal class LedDevice : ILedDevice, IInvalidatable
    {
        /// <summary>
        /// The two masks select separate groups of LedDeviceProperty bits. Each group may have at
        /// most one bit set.
        /// </summary>
        private const int DeviceTypeMask = 6136;
        private const int PhysicalMappingMask = 6;

        private readonly IInvalidatable _parent;

        public LedDevice(uint index, string description, IReadOnlyList<Led> leds, LedDeviceProperty property, IInvalidatable parent)
        {
            var deviceTypes = (int)property & DeviceTypeMask;
            var physicalMappings = (int)property & PhysicalMappingMask;
            // The test is "more than one", so a property with no device type or no mapping bit is
            // accepted.
            if (BitMaskExtensions.NumberOfSetBits(deviceTypes) > 1)
            {
                throw new ArgumentException($"Invalid properties {property}. Device can only have a single device type.");
            }
            if (BitMaskExtensions.NumberOfSetBits(physicalMappings) > 1)
            {
                throw new ArgumentException($"Invalid properties {property}. Device can only have a single physical mapping type.");
            }
            
            Leds = leds;
            foreach (var led in Leds)
            {
                // Each LED points back to this device, so an LED change can reach the device's
                // Invalidate.
                led.Parent = this;
            }
            _parent = parent;

            VendorApiSpecificDeviceId = index;
            Property = property;
            Description = description;
        }

        public string Description { get; }

        public LedDeviceProperty Property { get; }

        public uint VendorApiSpecificDeviceId { get; }

        public IReadOnlyList<Led> Leds { get; }

        public bool Invalidated { get; private set; }

        public void Invalidate()
        {
            // Forwards only on the transition from clean to invalidated, so repeated calls notify
            // the parent once until ClearInvalidationFlags resets the flag.
            if (!Invalidated)
            {
                _parent?.Invalidate();
            }
            Invalidated = true;
        }

        public void ClearInvalidationFlags()
        {
            Invalidated = false;
        }
    }
}
