/*
 * Converts between the native Stream Engine readiness enum and the local DeviceReadiness enum, and
 * reduces either one to an AvailabilityStatus. Each switch matches members by name, not by numeric
 * value, so the local numbering 0 to 7 never has to line up with the native values. Every method
 * throws ArgumentException for any value outside its eight named members. The two availability
 * mappings agree: for each native value, the result is the same whether it is mapped directly or
 * first converted to DeviceReadiness.
 */
using System;
using Tobii.StreamEngine;
using Tobii.EyeX.EyeTracking.StateComponents;

namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// Extension methods, so callers write readiness.ToAvailabilityStatus() or
    /// nativeReadiness.ToDeviceReadiness().
    /// </summary>
    public static class DeviceReadinessExtensions
    {
        /// <summary>
        /// Only malfunctioning and firmware-upgrading states count as not available. Waiting for a
        /// firmware upgrade, calibrating and paused all still report Available.
        /// </summary>
        public static AvailabilityStatus ToAvailabilityStatus(this DeviceReadiness deviceReadiness)
        {
            switch (deviceReadiness)
            {
                case DeviceReadiness.Malfunctioning:
                case DeviceReadiness.UpgradingFirmware:
                    return AvailabilityStatus.NotAvailable;
                
                case DeviceReadiness.WaitingForFirmwareUpgrade:
                case DeviceReadiness.WaitingForDisplayArea:
                case DeviceReadiness.WaitingForCalibration:
                case DeviceReadiness.Calibrating:
                case DeviceReadiness.Ready:
                case DeviceReadiness.Paused:
                    return AvailabilityStatus.Available;

                // Reached only by a value cast from an unnamed integer. For example,
                // (DeviceReadiness)8 throws with the message "Unsupported device readiness: 8".
                default:
                    throw new ArgumentException("Unsupported device readiness: " + deviceReadiness);
            }
        }

        /// <summary>
        /// Same split as the DeviceReadiness overload, applied to the native values, so a caller
        /// can skip the intermediate conversion.
        /// </summary>
        public static AvailabilityStatus ToAvailabilityStatus(this tobii_device_readiness_t deviceReadiness)
        {
            switch (deviceReadiness)
            {
                case tobii_device_readiness_t.TOBII_DEVICE_READINESS_MALFUNCTIONING:
                case tobii_device_readiness_t.TOBII_DEVICE_READINESS_UPGRADING_FIRMWARE:
                    return AvailabilityStatus.NotAvailable;

                case tobii_device_readiness_t.TOBII_DEVICE_READINESS_WAITING_FOR_FIRMWARE_UPGRADE:
                case tobii_device_readiness_t.TOBII_DEVICE_READINESS_WAITING_FOR_DISPLAY_AREA:
                case tobii_device_readiness_t.TOBII_DEVICE_READINESS_WAITING_FOR_CALIBRATION:
                case tobii_device_readiness_t.TOBII_DEVICE_READINESS_CALIBRATING:
                case tobii_device_readiness_t.TOBII_DEVICE_READINESS_READY:
                case tobii_device_readiness_t.TOBII_DEVICE_READINESS_PAUSED:
                    return AvailabilityStatus.Available;

                // Guards against native values outside the eight handled here, rather than
                // silently reporting them as available.
                default:
                    throw new ArgumentException("Unsupported device readiness: " + deviceReadiness);
            }
        }

        /// <summary>
        /// One-to-one mapping from native to local readiness. Applying the reverse overload to the
        /// result gives back the original value for every named member.
        /// </summary>
        public static DeviceReadiness ToDeviceReadiness(this tobii_device_readiness_t deviceReadiness)
        {
            switch (deviceReadiness)
            {
                case tobii_device_readiness_t.TOBII_DEVICE_READINESS_MALFUNCTIONING:
                    return DeviceReadiness.Malfunctioning;

                case tobii_device_readiness_t.TOBII_DEVICE_READINESS_WAITING_FOR_FIRMWARE_UPGRADE:
                    return DeviceReadiness.WaitingForFirmwareUpgrade;

                case tobii_device_readiness_t.TOBII_DEVICE_READINESS_UPGRADING_FIRMWARE:
                    return DeviceReadiness.UpgradingFirmware;

                case tobii_device_readiness_t.TOBII_DEVICE_READINESS_WAITING_FOR_DISPLAY_AREA:
                    return DeviceReadiness.WaitingForDisplayArea;

                case tobii_device_readiness_t.TOBII_DEVICE_READINESS_WAITING_FOR_CALIBRATION:
                    return DeviceReadiness.WaitingForCalibration;

                case tobii_device_readiness_t.TOBII_DEVICE_READINESS_CALIBRATING:
                    return DeviceReadiness.Calibrating;

                case tobii_device_readiness_t.TOBII_DEVICE_READINESS_READY:
                    return DeviceReadiness.Ready;

                case tobii_device_readiness_t.TOBII_DEVICE_READINESS_PAUSED:
                    return DeviceReadiness.Paused;

                default:
                    throw new ArgumentException("Unsupported device readiness: " + deviceReadiness);
            }
        }

        /// <summary>
        /// Despite its name, this overload converts the local enum back to the native
        /// tobii_device_readiness_t, for code that has to hand readiness to the native layer.
        /// </summary>
        public static tobii_device_readiness_t ToDeviceReadiness(this DeviceReadiness deviceReadiness)
        {
            switch (deviceReadiness)
            {
                case DeviceReadiness.Malfunctioning:
                    return tobii_device_readiness_t.TOBII_DEVICE_READINESS_MALFUNCTIONING;

                case DeviceReadiness.WaitingForFirmwareUpgrade:
                    return tobii_device_readiness_t.TOBII_DEVICE_READINESS_WAITING_FOR_FIRMWARE_UPGRADE;

                case DeviceReadiness.UpgradingFirmware:
                    return tobii_device_readiness_t.TOBII_DEVICE_READINESS_UPGRADING_FIRMWARE;

                case DeviceReadiness.WaitingForDisplayArea:
                    return tobii_device_readiness_t.TOBII_DEVICE_READINESS_WAITING_FOR_DISPLAY_AREA;

                case DeviceReadiness.WaitingForCalibration:
                    return tobii_device_readiness_t.TOBII_DEVICE_READINESS_WAITING_FOR_CALIBRATION;

                case DeviceReadiness.Calibrating:
                    return tobii_device_readiness_t.TOBII_DEVICE_READINESS_CALIBRATING;

                case DeviceReadiness.Ready:
                    return tobii_device_readiness_t.TOBII_DEVICE_READINESS_READY;

                case DeviceReadiness.Paused:
                    return tobii_device_readiness_t.TOBII_DEVICE_READINESS_PAUSED;

                // An undefined local value, such as one cast from an integer, has no native
                // counterpart and is rejected.
                default:
                    throw new ArgumentException("Unsupported device readiness: " + deviceReadiness);
            }
        }
    }
}
