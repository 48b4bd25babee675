/*
 * Drives device lighting through the ILigthController interface and exposes the lights as
 * LedDevice objects. Initialize starts the controller and then UpdateDevices enumerates devices.
 * The three known notebook models get a fixed zone layout from CyberelLayoutFactory. Every other
 * device gets a generic list of lights placed only by rough left/right and low/high flags, and
 * each LED's colour is read from the hardware. Update, the override point of the base class, sends
 * only invalidated lights and then commits them with a single LFX_Update call. A static
 * AssemblyResolve hook lets assemblies load from this assembly's folder or from the install folder
 * named in the registry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Win32;
using Tobii.EyeX.Interaction.Modules.LedControl.Device.AlienFx.LightFX;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Device.AlienFx
{
    internal class CyberelLedApiAbstraction : LedApiAbstractionBase
    {
        /// <summary>
        /// A TimeSpan of 70 ms, passed to the base constructor as the minimum update interval hint.
        /// </summary>
        private static readonly TimeSpan MinimumUpdateIntervalHintMilliseconds = TimeSpan.FromMilliseconds(70);
        /// <summary>
        /// Each mask selects the LFX_Position bits of a whole left, right, lower or upper plane. A
        /// position counts as being on a side if it sets any bit of that mask.
        /// </summary>
        private const int LeftPositionsMask = 0x1249249;
        private const int RightPositionsMask = 0x4924924;
        private const int LowerPositionsMask = 0x1C0E07;
        private const int UpperPositionsMask = 0x70381C0;
        /// <summary>
        /// Every LightFX call goes through this field, and Release sets it to null.
        /// </summary>
        private ILigthController _lightFx;
        /// <summary>
        /// Starts empty so Devices is not null before Initialize. UpdateDevices replaces it with a
        /// new list instead of editing it.
        /// </summary>
        private List<LedDevice> _devices;
        /// <summary>
        /// Initialize sets this flag even when device enumeration threw, and Release clears it.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Whether the Cyberel LightFX SDK is supported on the system
        /// </summary>
        public override bool IsSupported()
        {
            // Reports support when LightFX.dll exists in this assembly's folder or in the registry
            // install folder. The file is only checked for here, not loaded.
            return GetAssemblyPaths()
                .Select(path => Path.Combine(path, new AssemblyName("LightFX") + ".dll"))
                .Any(File.Exists);
        }

        static CyberelLedApiAbstraction()
        {
            // Runs once for the type before first use, so any later assembly load that ordinary
            // probing cannot satisfy falls back to LoadFromSameFolder.
            AppDomain.CurrentDomain.AssemblyResolve += LoadFromSameFolder;
        }

        /// <summary>
        /// Get the path to the current assembly
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                var codeBase = Assembly.GetExecutingAssembly().CodeBase;
                var uri = new UriBuilder(codeBase);
                // Unescapes the code-base URI path, for example %20 to a space, so the returned
                // directory matches the file system.
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        private static IEnumerable<string> GetAssemblyPaths()
        {
            var codeBase = Assembly.GetExecutingAssembly().CodeBase;
            var uri = new UriBuilder(codeBase);
            string path = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            // The executing assembly's folder comes first, so a copy beside this assembly is
            // preferred over the installed one by both IsSupported and LoadFromSameFolder.
            var result = new List<string> { path };
            // Yields null when the key or value is absent, and in that case only the assembly
            // folder is searched.
            var cyberelInstallRoot = (string)Registry.GetValue(
                "HKEY_LOCAL_MACHINE\\SOFTWARE\\Cyberel\\Command Center",
                "InstallDir",
                null);
            if (cyberelInstallRoot != null)
            {
                result.Add(cyberelInstallRoot);
            }
            return result;
        }

        private static Assembly LoadFromSameFolder(object sender, ResolveEventArgs args)
        {
            foreach (var path in GetAssemblyPaths())
            {
                // Only the simple name is used, so any version, culture or key in the requested
                // name is ignored and the first file with that name is loaded.
                string assemblyPath = Path.Combine(path, new AssemblyName(args.Name).Name + ".dll");
                if (File.Exists(assemblyPath))
                {
                    return Assembly.LoadFrom(assemblyPath);
                }
            }

            // Returning null tells the runtime this handler could not resolve the request.
            return null;
        }

        /// <summary>
        /// The parameterless constructor uses the real LightFXController. The other constructor
        /// accepts any ILigthController.
        /// </summary>
        public CyberelLedApiAbstraction()
            : this(new LightFXController())
        {
        }

        /// <summary>
        /// Construct an instance with a specific api implementation for testing.
        /// </summary>
        /// <param name="api">Api implementation to use.</param>
        public CyberelLedApiAbstraction(ILigthController api)
            : base(MinimumUpdateIntervalHintMilliseconds, 3426)
        {
            _lightFx = api;
            _devices = new List<LedDevice>(0);
        }

        public override void Initialize(LedControlConfiguration configuration, IDeviceDiscovery deviceDiscovery)
        {
            // Vendor filtering runs before the initialized check. A null configuration accepts
            // every vendor.
            if (configuration != null && !configuration.AcceptVendor(VendorId))
            {
                return;
            }

            // Once initialized, repeated calls return at once and do not enumerate devices again.
            if (_initialized)
            {
                return;
            }

            LFX_Result result = _lightFx.LFX_Initialize();
            // A missing device gets its own message. Any other non-success result is reported with
            // its enum name.
            if(result == LFX_Result.LFX_ERROR_NODEVS)
            {
                throw new VendorSpecificDeviceException("Failed to initialize: No available devices");
            }
            if (result != LFX_Result.LFX_SUCCESS)
            {
                throw new VendorSpecificDeviceException("Failed to initialize: " + result);
            }

            // An exception during enumeration is written to the console as a stack trace and
            // initialization still completes, so Devices keeps the list it held before the call.
            try
            {
                UpdateDevices(configuration, deviceDiscovery);
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.StackTrace);
            }

            _initialized = true;
        }

        public override bool IsInitialized => _initialized;

        public override IReadOnlyList<ILedDevice> Devices => _devices;

        public override void Release()
        {
            // After the first Release the controller is null, so further calls do nothing.
            if (_lightFx == null)
            {
                return;
            }

            _lightFx.LFX_Release();
            _lightFx = null;
            _initialized = false;
        }

        /// <summary>
        /// Performs the actual update of the devices.
        /// </summary>
        /// <returns>Whether the update succeeded or not.</returns>
        protected override bool Update()
        {
            // A light is sent only when both its device and the light itself are invalidated.
            // Flags are cleared even when a write fails, so a failed light is not sent again until
            // it is invalidated anew.
            bool success = true;
            foreach (var led in _devices)
            {
                if (!led.Invalidated)
                {
                    continue;
                }

                foreach (var light in led.Leds)
                {
                    if (!light.Invalidated)
                    {
                        continue;
                    }

                    // The colour struct receives A, R, G and B in that order.
                    if (_lightFx.LFX_SetLightColor(light.DeviceId, light.VendorApiId,
                            new LFX_ColorStruct(light.Color.A, light.Color.R, light.Color.G, light.Color.B)) !=
                        LFX_Result.LFX_SUCCESS)
                    {
                        success = false;
                    }

                    light.ClearInvalidationFlag();
                }

                led.ClearInvalidationFlags();
            }
            // LFX_Update is evaluated first, so it runs on every pass, even when nothing was sent.
            // The result is false if that commit or any single light write failed.
            return _lightFx.LFX_Update() == LFX_Result.LFX_SUCCESS && success;
        }

        /// <summary>
        /// Update the internal list of devices.
        /// </summary>
        /// <param name="configuration">Configuration to be applied.</param>
        /// <param name="deviceDiscovery">Device discovery mechanism</param>
        private void UpdateDevices(LedControlConfiguration configuration, IDeviceDiscovery deviceDiscovery)
        {
            // A failed count query is treated as zero devices, which leaves Devices empty.
            if (_lightFx.LFX_GetNumDevices(out uint deviceCount) != LFX_Result.LFX_SUCCESS)
            {
                deviceCount = 0;
            }

            var devices = new List<LedDevice>((int)deviceCount);
            for (uint deviceIndex = 0; deviceIndex < deviceCount; deviceIndex++)
            {
                // A device whose description or light count cannot be read is skipped. deviceIndex
                // still advances, so LedDevice ids keep the controller's indices and may have
                // gaps.
                if (_lightFx.LFX_GetDeviceDescription(deviceIndex, out StringBuilder deviceDescription, 255,
                        out LFX_DeviceType deviceType) != LFX_Result.LFX_SUCCESS)
                {
                    continue;
                }

                if (_lightFx.LFX_GetNumLights(deviceIndex, out uint numLights) != LFX_Result.LFX_SUCCESS)
                {
                    continue;
                }

                LedDevice newDevice = null;

                // Matching is case-insensitive through ToLower. A known model that the
                // configuration rejects leaves newDevice null and is not added, rather than
                // falling back to the generic branch.
                switch (deviceDescription.ToString().ToLower())
                {
                    // AW15 R4
                    case "cyberel15r4":
                        // Both 15-inch variants are filtered by the same product,
                        // CyberelTobiiAwareLegacyZone.
                        if (configuration == null || configuration.AcceptProduct(Products.CyberelTobiiAwareLegacyZone))
                        {
                            newDevice = new LedDevice(
                                deviceIndex,
                                "Cyberel 15 R4",
                                CyberelLayoutFactory.CreateCassiniColorLayout(
                                    deviceIndex, CyberelLayoutFactory.CassiniVariety.Cassini15R4),
                                LedDeviceProperty.DeviceTypeNotebook,
                                this);
                        }

                        break;

                    // AW15 R3
                    case "cyberel15r3":
                        if (configuration == null || configuration.AcceptProduct(Products.CyberelTobiiAwareLegacyZone))
                        {
                            newDevice = new LedDevice(
                                deviceIndex,
                                "Cyberel 15 R3",
                                CyberelLayoutFactory.CreateCassiniColorLayout(
                                    deviceIndex, CyberelLayoutFactory.CassiniVariety.Cassini15R3),
                                LedDeviceProperty.DeviceTypeNotebook,
                                this);
                        }

                        break;

                    // Cyberel 17 R4
                    case "cyberel17r4":
                        if (configuration == null || configuration.AcceptProduct(Products.CyberelTobiiC17LegacyZonePid))
                        {
                            newDevice = new LedDevice(
                                deviceIndex,
                                "Cyberel 17 R4",
                                CyberelLayoutFactory.CreateCassiniColorLayout(
                                    deviceIndex, CyberelLayoutFactory.CassiniVariety.Cassini17R4
                                ),
                                LedDeviceProperty.DeviceTypeNotebook,
                                this);
                        }

                        break;

                    // Generic fallback behavior for any Cyberel device not listed above.
                    default:
                        {
                            // Here numLights sets the light count, while the known models always
                            // get the factory's eleven zones whatever numLights reports. No
                            // product filter applies to this branch.
                            var lights = new List<Led>();
                            for (uint lightIndex = 0; lightIndex < numLights; lightIndex++)
                            {
                                // Every generic light is tagged ambient. If the location query
                                // fails, it keeps only that flag and gets no horizontal or
                                // vertical position.
                                var roughPosition = LedProperty.CategoryAmbient;
                                if (LFX_Result.LFX_SUCCESS ==
                                    _lightFx.LFX_GetLightLocation(deviceIndex, lightIndex, out LFX_Position position))
                                {
                                    roughPosition |= LightFxPositionToRoughPosition(position);
                                }

                                // Generic lights have no geometry. Each gets an empty box and
                                // LedId.Reserved, starts black until the colour read below, and
                                // uses the light index as vendor id and the device index as device
                                // id.
                                lights.Add(new Led(
                                    LedId.Reserved,
                                    roughPosition,
                                    BoundingBox.Empty,
                                    KnownColor.Black,
                                    lightIndex,
                                    deviceIndex));
                            }

                            newDevice = new LedDevice(
                                deviceIndex,
                                "Generic Cyberel Device",
                                lights,
                                DeviceTypeToLedDeviceProperty(deviceType),
                                this);
                        }
                        break;
                }

                if (newDevice != null)
                {
                    foreach (var led in newDevice.Leds)
                    {
                        // Reads each light's current colour back into the model. A failed read
                        // leaves the colour the Led was built with, and the fourth Color argument
                        // is fixed at 255.
                        if (LFX_Result.LFX_SUCCESS == _lightFx.LFX_GetLightColor(led.DeviceId, led.VendorApiId, out LFX_ColorStruct originalColor))
                        {
                            led.Color = new Color(originalColor.red, originalColor.green, originalColor.blue, 255);
                        }
                    }

                    devices.Add(newDevice);
                }
            }

            // Replaced as a whole, so Devices never exposes a partly built list.
            _devices = devices;
        }

        private static LedProperty LightFxPositionToRoughPosition(LightFX.LFX_Position position)
        {
            // The horizontal and vertical axes are decided independently. Left is tested before
            // right, so a position with bits in both masks counts as left, and low likewise wins
            // over high. A position that matches neither mask of an axis is centre.
            LedProperty result = LedProperty.Any;

            if (((int)position & LeftPositionsMask) != 0)
            {
                result |= LedProperty.HorizontalPositionLeft;
            }
            else if (((int)position & RightPositionsMask) != 0)
            {
                result |= LedProperty.HorizontalPositionRight;
            }
            else
            {
                result |= LedProperty.HorizontalPositionCenter;
            }

            if (((int)position & LowerPositionsMask) != 0)
            {
                result |= LedProperty.VerticalPositionLow;
            }
            else if (((int)position & UpperPositionsMask) != 0)
            {
                result |= LedProperty.VerticalPositionHigh;
            }
            else
            {
                result |= LedProperty.VerticalPositionCenter;
            }

            return result;
        }

        private static LedDeviceProperty DeviceTypeToLedDeviceProperty(LightFX.LFX_DeviceType deviceType)
        {
            // Any device type not listed, including unknown values, maps to DeviceTypeOther.
            switch (deviceType)
            {
                case LightFX.LFX_DeviceType.LFX_DEVICETYPE_DISPLAY:
                    return LedDeviceProperty.DeviceTypeDisplay;

                case LightFX.LFX_DeviceType.LFX_DEVICETYPE_GAMEPAD:
                    return LedDeviceProperty.DeviceTypeGamepad;

                case LightFX.LFX_DeviceType.LFX_DEVICETYPE_KEYBOARD:
                    return LedDeviceProperty.DeviceTypeKeyboard;

                case LightFX.LFX_DeviceType.LFX_DEVICETYPE_MOUSE:
                    return LedDeviceProperty.DeviceTypeMouse;

                case LightFX.LFX_DeviceType.LFX_DEVICETYPE_NOTEBOOK:
                    return LedDeviceProperty.DeviceTypeNotebook;

                default:
                    return LedDeviceProperty.DeviceTypeOther;
            }
        }
    }
}
