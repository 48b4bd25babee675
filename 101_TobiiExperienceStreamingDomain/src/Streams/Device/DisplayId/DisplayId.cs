using System;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId
{
    /// <summary>
    /// Identifies the display a tracker is mounted on: the monitor's instance id, its EDID-based
    /// identifier, the mounting rotation and the format version. The tracker stores it as one
    /// string (DisplayIdString, the four fields joined by '|'); a string that does not hold the
    /// four fields, or has no monitor instance id, parses to an invalid id.
    /// </summary>
    public class DisplayId : IEquatable<DisplayId>
    {
        private const char Separator = '|';

        public DisplayId(string monitorInstanceId, string monitorIdentifier, string rotation, string version)
        {
            MonitorInstanceId = monitorInstanceId ?? string.Empty;
            MonitorIdentifier = monitorIdentifier ?? string.Empty;
            Rotation = rotation ?? string.Empty;
            Version = version ?? string.Empty;
        }

        public string MonitorInstanceId { get; }
        public string MonitorIdentifier { get; }
        public string Rotation { get; }

        /// <summary>
        /// The mounting rotation as a number (0 when the rotation field is not one).
        /// </summary>
        public int Orientation => int.TryParse(Rotation, out var orientation) ? orientation : 0;
        public string Version { get; }

        public bool IsValid => MonitorInstanceId.Length > 0;

        public string DisplayIdString => IsValid
            ? string.Join(Separator.ToString(), MonitorInstanceId, MonitorIdentifier, Rotation, Version)
            : string.Empty;

        public static DisplayId Parse(string displayIdString)
        {
            var fields = (displayIdString ?? string.Empty).Split(Separator);
            return fields.Length == 4
                ? new DisplayId(fields[0], fields[1], fields[2], fields[3])
                : new DisplayId(string.Empty, string.Empty, string.Empty, string.Empty);
        }

        public bool Equals(DisplayId other) => other is not null && DisplayIdString == other.DisplayIdString;

        public override bool Equals(object obj) => Equals(obj as DisplayId);

        public override int GetHashCode() => DisplayIdString.GetHashCode();

        public override string ToString() => DisplayIdString;
    }
}
