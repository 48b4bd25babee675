// Stands in for the firmware upgrade library's managed API (Tobii.FirmwareUpgrade.Net): an upgrade context per
// tracker and the upgrade itself, reported through a state receiver. The tracker upgraded is the simulated tracker of
// the stream library stand-in; a package is read as described in NativeMethods.
using System;
using System.Collections.Generic;
using Tobii.StreamEngine.Simulation;

namespace Tobii.FirmwareUpgrade.Net
{
    public enum FirmwareUpgradeError
    {
        FwuNoError = 0,
        None = FwuNoError,
        FwuInvalidParameter,
        FwuConnectionFailed,
        FwuInvalidPackage
    }

    public enum FirmwareUpgradeState
    {
        Unknown,
        UploadingPackage,
        Upgrading,
        DeviceBusy,
        FirmwareUpgradeDone,
        FirmwareUpgradeFailed
    }

    public class FirmwareUpgradeCustomLog
    {
        /// <summary>Receives the log level (0 = information, 1 = error) and the message.</summary>
        public Action<int, string> LogFunc { get; set; }
    }

    public delegate void FirmwareUpgradeStateFunc(FirmwareUpgradeState state, int bufferSize, IntPtr buffer);

    public class FirmwareUpgradeCustomStateReceiver
    {
        public FirmwareUpgradeStateFunc stateFunc;
    }

    public static class FirmwareUpgrade
    {
        private static readonly object Sync = new object();
        private static readonly Dictionary<IntPtr, KeyValuePair<string, FirmwareUpgradeCustomLog>> Contexts = new Dictionary<IntPtr, KeyValuePair<string, FirmwareUpgradeCustomLog>>();
        private static long _nextContext = 0xF700;

        /// <summary>Opens an upgrade context for the tracker at the URI; it must be the connected simulated tracker.</summary>
        public static FirmwareUpgradeError CreateContext(out IntPtr context, string trackerUri, FirmwareUpgradeCustomLog customLog = null)
        {
            context = IntPtr.Zero;
            if (string.IsNullOrEmpty(trackerUri))
            {
                return FirmwareUpgradeError.FwuInvalidParameter;
            }
            if (!SimulatedEyeTracker.Connected || trackerUri.TrimEnd('/') != SimulatedEyeTracker.Url)
            {
                customLog?.LogFunc?.Invoke(1, "No tracker at " + trackerUri);
                return FirmwareUpgradeError.FwuConnectionFailed;
            }
            lock (Sync)
            {
                context = new IntPtr(++_nextContext);
                Contexts.Add(context, new KeyValuePair<string, FirmwareUpgradeCustomLog>(trackerUri, customLog));
            }
            return FirmwareUpgradeError.FwuNoError;
        }

        /// <summary>
        /// Uploads the package to the tracker and installs its firmware version, reporting UploadingPackage,
        /// Upgrading and FirmwareUpgradeDone, or FirmwareUpgradeFailed when the package can't be used.
        /// </summary>
        public static FirmwareUpgradeError UpgradeFirmware(IntPtr context, string firmwarePackagePath, FirmwareUpgradeCustomStateReceiver receiver)
        {
            KeyValuePair<string, FirmwareUpgradeCustomLog> entry;
            lock (Sync)
            {
                if (!Contexts.TryGetValue(context, out entry))
                {
                    return FirmwareUpgradeError.FwuInvalidParameter;
                }
            }
            Action<FirmwareUpgradeState> report = state => receiver?.stateFunc?.Invoke(state, 0, IntPtr.Zero);

            report(FirmwareUpgradeState.UploadingPackage);
            var package = NativeMethods.ReadPackage(firmwarePackagePath);
            string version;
            if (package == null || !package.TryGetValue("firmware_version", out version) || version.Length == 0)
            {
                entry.Value?.LogFunc?.Invoke(1, "Not a firmware package: " + firmwarePackagePath);
                report(FirmwareUpgradeState.FirmwareUpgradeFailed);
                return FirmwareUpgradeError.FwuInvalidPackage;
            }

            report(FirmwareUpgradeState.Upgrading);
            var info = SimulatedEyeTracker.DeviceInfo;
            info.firmware_version = version;
            SimulatedEyeTracker.DeviceInfo = info;
            entry.Value?.LogFunc?.Invoke(0, "Firmware " + version + " installed on " + entry.Key);
            report(FirmwareUpgradeState.FirmwareUpgradeDone);
            return FirmwareUpgradeError.FwuNoError;
        }

        public static FirmwareUpgradeError DestroyContext(IntPtr context)
        {
            lock (Sync)
            {
                return Contexts.Remove(context) ? FirmwareUpgradeError.FwuNoError : FirmwareUpgradeError.FwuInvalidParameter;
            }
        }
    }
}
