/*
 * Holds values read from a monitor's EDID data (serial number, size hint, native resolution and
 * two identifier byte arrays) and renders them as text. Both byte arrays are written as two-digit
 * uppercase hex, each byte followed by a space, through append helpers that ToString and the
 * single-string getters share.
 */
using System.Text;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Tech.NETCommon.Displays
{
    public class EdidDataInfo
    {
        /// <summary>
        /// Stores the arguments as given, with no null or length checks; ToString throws if either
        /// byte array is null.
        /// </summary>
        public EdidDataInfo(string monitorSerialNumber, Size monitorSizeHint, Size nativeResolution, byte[] eyeTrackerIdentifierBytes, byte[] monitorIdentifierBytes)
        {
            MonitorSerialNumber = monitorSerialNumber;
            MonitorSizeHint = monitorSizeHint;
            NativeResolution = nativeResolution;
            EyeTrackerIdentifierBytes = eyeTrackerIdentifierBytes;
            MonitorIdentifierBytes = monitorIdentifierBytes;
        }

        public string MonitorSerialNumber { get; }

        /// <summary>
        ///     Indicates the approximate screen size in cm.
        /// </summary>
        public Size MonitorSizeHint { get; }

        public Size NativeResolution { get; }
        /// <summary>
        /// ToString labels these bytes as EDID offsets 12 to 17, but any array handed to the
        /// constructor is kept whatever its length.
        /// </summary>
        public byte[] EyeTrackerIdentifierBytes { get; }
        /// <summary>
        /// ToString labels these bytes as EDID offsets 8 to 17.
        /// </summary>
        public byte[] MonitorIdentifierBytes { get; }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine($"Monitor size hint (from EDID data): {MonitorSizeHint}");
            stringBuilder.AppendLine("Monitor serial number (from EDID data): " + MonitorSerialNumber);
            stringBuilder.AppendLine("Eye tracker identifier bytes (EDID data bytes offset 12 to 17) in HEX:");
            AppendEdidDataTrackerIdentifierBytes(stringBuilder);
            stringBuilder.AppendLine("Monitor id identifier bytes (EDID data bytes offset 8 to 17) in HEX:");
            AppendMonitorIdentifierBytes(stringBuilder);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns "0A FF 12 " for the bytes 0x0A, 0xFF and 0x12, trailing space included; an empty
        /// array gives an empty string.
        /// </summary>
        public string GetEdidDataTrackerIdentifierBytesAsString()
        {
            var stringBuilder = new StringBuilder();
            AppendEdidDataTrackerIdentifierBytes(stringBuilder);
            return stringBuilder.ToString();
        }

        private void AppendEdidDataTrackerIdentifierBytes(StringBuilder stringBuilder)
        {
            foreach (var _byte in EyeTrackerIdentifierBytes)
            {
                stringBuilder.Append($"{_byte:X2} ");
            }
        }

        private string GetMonitorIdIdentifierBytesAsString()
        {
            var stringBuilder = new StringBuilder();
            AppendMonitorIdentifierBytes(stringBuilder);
            return stringBuilder.ToString();
        }

        private void AppendMonitorIdentifierBytes(StringBuilder stringBuilder)
        {
            foreach (var _byte in MonitorIdentifierBytes)
            {
                stringBuilder.Append($"{_byte:X2} ");
            }
        }
    }
}
