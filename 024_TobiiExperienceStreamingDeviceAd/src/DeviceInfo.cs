using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Tobii.Experience.Streaming.DeviceAdapter
{
    /// <summary>
    /// Data class DeviceInfo containing information about connected device, this implementation is based on NGP JSON object "DeviceInfo"
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// Serial number string UNIQUE for a given device
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Device Model: e.g. CES, NINJA
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// HW Generation: e.g. Red, Verde. OPTIONAL from API NGP v2.31.0
        /// </summary>
        public string Generation { get; set; }

        /// <summary>
        /// Firmware Version: e.g. 4.2
        /// </summary>
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Integration id - usually unused. OPTIONAL. Can have empty string value even if present.
        /// </summary>
        public string IntegrationId { get; set; }

        /// <summary>
        /// Board ID/hw cal version from calibration. OPTIONAL from API NGP v2.31.0
        /// </summary>
        public string HwCalibrationVersion { get; set; }

        /// <summary>
        /// Hw Calibration Date. Optional from API NGP v2.31.0
        /// </summary>
        public string HwCalibrationDate { get; set; }

        /// <summary>
        /// Lot ID. OPTIONAL from API NGP v2.31.0.
        /// </summary>
        public string LotId { get; set; }

        /// <summary>
        /// Integration type : Prototype/Production - related to serial number. OPTIONAL from API NGP v2.31.0.
        /// </summary>
        public string IntegrationType { get; set; }

        /// <summary>
        /// Runtime build version. OPTIONAL from API NGP v2.31.0
        /// </summary>
        public string RuntimeBuildVersion { get; set; }

        /// <summary>
        /// Output Frequency, e.g. 90. OPTIONAL from API NGP v2.31.0. API NGP v2.38.0: This field used to be a number but is now always a string to distinguish from the new values (off, 40-90&110 and 540).
        /// </summary>
        public string OutputFrequency { get; set; }

        /// <summary>
        /// Platform type, e.g. "NUC3.0". OPTIONAL from API NGP v2.38.0
        /// </summary>
        public string PlatformType { get; set; }

        /// <summary>
        /// Sub platform type, e.g. "Integrated PC", "Compass Dual", "Compass Single USB". OPTIONAL from API NGP v2.38.0
        /// </summary>
        public string SubplatformType { get; set; }
    }
}
