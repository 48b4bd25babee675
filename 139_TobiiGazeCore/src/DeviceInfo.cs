/*
 * Holds four descriptive strings for an eye tracker device. A caller can supply them directly, or
 * they are decoded from one of two native structs whose fields are zero-terminated UTF-8 buffers.
 * Equality compares all four strings, while the hash code uses only the serial number.
 */
using Tobii.Gaze.Core.Internal.DataTypes;

namespace Tobii.Gaze.Core
{
    /// <summary>
    /// This struct holds the device information.
    /// </summary>
    public struct DeviceInfo
    {
        private readonly string _serialNumber;
        private readonly string _model;
        private readonly string _generation;
        private readonly string _firmwareVersion;

        /// <summary>
        /// Creates a DeviceInfo object.
        /// </summary>
        public DeviceInfo(string serialNumber, string model, string generation, string firmwareVersion)
        {
            _serialNumber = serialNumber;
            _model = model;
            _generation = generation;
            _firmwareVersion = firmwareVersion;
        }

        /// <summary>
        /// Each native buffer is decoded up to its first zero byte, so trailing buffer space never
        /// appears in the resulting string.
        /// </summary>
        internal DeviceInfo(InternalDeviceInfo d)
        {
            _serialNumber = Internal.MarshalingHelper.GetZeroTerminatedUtf8String(d.SerialNumber);
            _model = Internal.MarshalingHelper.GetZeroTerminatedUtf8String(d.Model);
            _generation = Internal.MarshalingHelper.GetZeroTerminatedUtf8String(d.Generation);
            _firmwareVersion = Internal.MarshalingHelper.GetZeroTerminatedUtf8String(d.FirmwareVersion);
        }

        /// <summary>
        /// The USB struct uses different field names: ProductName is stored as the model and
        /// PlatformType as the generation. After that, the two kinds of DeviceInfo cannot be told
        /// apart.
        /// </summary>
        internal DeviceInfo(InternalUsbDeviceInfo d)
        {
            _serialNumber = Internal.MarshalingHelper.GetZeroTerminatedUtf8String(d.SerialNumber);
            _model = Internal.MarshalingHelper.GetZeroTerminatedUtf8String(d.ProductName);
            _generation = Internal.MarshalingHelper.GetZeroTerminatedUtf8String(d.PlatformType);
            _firmwareVersion = Internal.MarshalingHelper.GetZeroTerminatedUtf8String(d.FirmwareVersion);
        }

        /// <summary>The serial number of the device.</summary>
        public string SerialNumber { get { return _serialNumber; } }

        /// <summary>The model of the device.</summary>
        public string Model { get { return _model; } }

        /// <summary>The generation of the device.</summary>
        public string Generation { get { return _generation; } }

        /// <summary>The firmware version of the device.</summary>
        public string FirmwareVersion { get { return _firmwareVersion; } }

        public static bool operator ==(DeviceInfo deviceInfo1, DeviceInfo deviceInfo2)
        {
            return deviceInfo1.Equals(deviceInfo2);
        }

        public static bool operator !=(DeviceInfo deviceInfo1, DeviceInfo deviceInfo2)
        {
            return !deviceInfo1.Equals(deviceInfo2);
        }

        public override bool Equals(object obj)
        {
            // A boxed null, or a value of any other type, fails here or at the `is` check. Only a
            // boxed DeviceInfo reaches the typed comparison.
            if (ReferenceEquals(null, obj)) return false;
            return obj is DeviceInfo && Equals((DeviceInfo)obj);
        }

        /// <summary>
        /// The static string.Equals does an ordinal comparison and treats two null fields as equal.
        /// A null field and an empty field are unequal.
        /// </summary>
        public bool Equals(DeviceInfo other)
        {
            return string.Equals(SerialNumber, other.SerialNumber) &&
                   string.Equals(Model, other.Model) &&
                   string.Equals(Generation, other.Generation) &&
                   string.Equals(FirmwareVersion, other.FirmwareVersion);
        }

        /// <summary>
        /// Equal values always share a serial number, so hashing that single field stays consistent
        /// with Equals. Devices with the same serial but a different firmware string land in the
        /// same hash bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return SerialNumber.GetHashCode();
        }
    }
}
