using System.Collections.Generic;

// IDisposable not needed; no unmanaged memory
#pragma warning disable CA1001

namespace Tobii.EyeX.Interaction.Modules.LedControl.Device.GSdk
{
    /// <summary>
    /// API abstraction for Logitech LED devices
    /// </summary>
    internal class LogitechLedApiAbstraction : LedApiAbstractionBase
    {
        private ILogitechGsdk _api;
        private List<LedDevice> _devices;
        private bool _initialized;

        public LogitechLedApiAbstraction()
            : this(new LogitechGsdkWrapper())
        {
        }

        /// <summary>
        /// The vendor id passed to the base is what Initialize checks against the configuration's
        /// accepted vendors. A zero interval sets no minimum time between updates.
        /// </summary>
        public LogitechLedApiAbstraction(ILogitechGsdk api)
            : base(System.TimeSpan.Zero, 1133)
        {
            _api = api;
            _devices = new List<LedDevice>(0);
        }

        /// <summary>
        /// Query whether the SDK wrapped by this abstraction is present on the system.
        /// </summary>
        /// <returns>Whether the SDK wrapped by this abstraction is present on the system.</returns>
        public override bool IsSupported()
        {
            // This always reports support; whether the SDK is really present only shows when
            // LogiLedInit is called in Initialize.
            return true;
        }

        public override void Initialize(LedControlConfiguration configuration, IDeviceDiscovery deviceDiscoveryProvider)
        {
            // A second call keeps the existing SDK session, so the lighting saved by the first
            // call is not overwritten.
            if (_initialized)
            {
                return;
            }

            // A rejected vendor leaves the SDK untouched and the device list empty. A null
            // configuration accepts everything.
            if (configuration != null && !configuration.AcceptVendor(VendorId))
            {
                return;
            }

            if (!_api.LogiLedInit())
            {
                throw new VendorSpecificDeviceException("Failed to initialize Logitech G-SDK");
            }

            // The lighting must be saved before any key is changed, so that Release can put it
            // back.
            _api.LogiLedSaveCurrentLighting();

            // This is set before device discovery so that Release still restores and shuts down
            // the SDK if UpdateDevices throws.
            _initialized = true;

            UpdateDevices(configuration, deviceDiscoveryProvider);
        }

        public override bool IsInitialized => _initialized;

        public override IReadOnlyList<ILedDevice> Devices => _devices;

        public override void Release()
        {
            if (!_initialized)
            {
                return;
            }

            // The saved lighting is restored while the SDK is still running, before it is shut
            // down.
            _api.LogiLedRestoreLighting();
            _api.LogiLedShutdown();
            _devices = new List<LedDevice>(0);
            _initialized = false;
        }

        /// <summary>
        /// Performs the actual update of the devices.
        /// </summary>
        /// <returns>Whether the update succeeded or not.</returns>
        protected override bool Update()
        {
            int ledsTotal = 0;
            int ledsUpdated = 0;
            foreach (var device in _devices)
            {
                if (!device.Invalidated)
                {
                    continue;
                }

                // Only the invalidated LEDs of an invalidated device are sent and counted toward
                // the total. The method therefore returns true only if every LED sent in this
                // pass was written.
                foreach (var led in device.Leds)
                {
                    if (!led.Invalidated)
                    {
                        continue;
                    }

                    ledsTotal++;

                    // The LED id is passed as the HID key code. Each channel is scaled from 0–255
                    // to the SDK's 0–100 percent range and truncated; for example, 128 becomes 50.
                    if (_api.LogiLedSetLightingForKeyWithHidCode((int)led.Id, (int)(led.Color.R / 255f * 100f), (int)(led.Color.G / 255f * 100f), (int)(led.Color.B / 255f * 100f)))
                    {
                        ledsUpdated++;
                    }

                    // The flag is cleared even when the SDK call fails, so a failed key is not
                    // retried until its colour changes again.
                    led.ClearInvalidationFlag();
                }

                device.ClearInvalidationFlags();
            }

            return ledsUpdated == ledsTotal;
        }

        /// <summary>
        /// Update the internal list of devices.
        /// </summary>
        /// <param name="configuration">Configuration to be applied.</param>
        /// <param name="deviceDiscoveryProvider">Device discovery provider</param>
        private void UpdateDevices(LedControlConfiguration configuration, IDeviceDiscovery deviceDiscoveryProvider)
        {
            var devices = new List<LedDevice>();

            // Each device's id is its position in this list, so the ids stay contiguous from zero
            // whichever products are present or accepted.
            if (deviceDiscoveryProvider.FindDevice(Products.LogitechKeyboardG810))
            {
                if (configuration == null || configuration.AcceptProduct(Products.LogitechKeyboardG810))
                {
                    devices.Add(new LedDevice(
                        (uint)devices.Count,
                        "Logitech G810 Orion Spectrum RGB Keyboard",
                        LogitechLayoutFactory.CreateLogitechG810Layout(),
                        LedDeviceProperty.PhysicalMappingExact | LedDeviceProperty.DeviceTypeKeyboard,
                        this));
                }
            }

            if (deviceDiscoveryProvider.FindDevice(Products.LogitechKeyboardG910))
            {
                if (configuration == null || configuration.AcceptProduct(Products.LogitechKeyboardG910))
                {
                    devices.Add(new LedDevice(
                        (uint)devices.Count,
                        "Logitech G910 Orion Spectrum RGB Keyboard",
                        LogitechLayoutFactory.CreateLogitechG910Layout(),
                        LedDeviceProperty.PhysicalMappingExact | LedDeviceProperty.DeviceTypeKeyboard,
                        this));
                }
            }

            // Virtual devices are registered as G810
            if (deviceDiscoveryProvider.FindDevice(Products.LogitechKeyboardVirtual))
            {
                if (configuration == null || configuration.AcceptProduct(Products.LogitechKeyboardVirtual))
                {
                    devices.Add(new LedDevice(
                        (uint)devices.Count,
                        "Logitech Virtual RGB Keyboard",
                        LogitechLayoutFactory.CreateLogitechG810Layout(),
                        LedDeviceProperty.PhysicalMappingExact | LedDeviceProperty.DeviceTypeKeyboard,
                        this));
                }
            }

            _devices = devices;
        }
    }
}
