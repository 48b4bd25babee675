/*
 * An immutable pair of 16-bit vendor and product IDs with value equality, so it can serve as a
 * HashSet key during device discovery and be compared against known product definitions.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Device
{
    public struct DeviceIdentifier : IEquatable<DeviceIdentifier>
    {
        public readonly ushort Vid;
        public readonly ushort Pid;

        [SuppressMessage("ReSharper", "ConvertToAutoProperty")]
        internal DeviceIdentifier(ushort vid, ushort pid)
        {
            Vid = vid;
            Pid = pid;
        }

        public bool Equals(DeviceIdentifier other)
        {
            return Vid == other.Vid && Pid == other.Pid;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            return obj is DeviceIdentifier && Equals((DeviceIdentifier) obj);
        }

        public override int GetHashCode()
        {
            // Multiplying Vid by 397 makes swapped pairs hash apart: (1,2) gives 397^2 = 399,
            // while (2,1) gives 794^1 = 795.
            return (Vid.GetHashCode() * 397) ^ Pid.GetHashCode();
        }

        public override string ToString()
        {
            // Produces four uppercase hex digits per field, zero padded, such as "VID=046D,
            // PID=C337".
            return new StringBuilder().Append("VID=").Append(Vid.ToString("X4"))
                .Append(", PID=").Append(Pid.ToString("X4")).ToString();
        }
    }
}
