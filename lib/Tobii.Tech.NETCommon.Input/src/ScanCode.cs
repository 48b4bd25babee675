using System;
using System.Globalization;

namespace Tobii.Tech.NETCommon.Input
{
    /// <summary>
    /// A keyboard scan code: the physical key, whatever the layout maps it to.
    /// </summary>
    public struct ScanCode : IEquatable<ScanCode>
    {
        public ScanCode(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public uint ToUInt()
        {
            return (uint)Value;
        }

        public bool Equals(ScanCode other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return obj is ScanCode other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Value;
        }

        /// <summary>
        /// The number alone, as shortcut strings store it after "SC_".
        /// </summary>
        public override string ToString()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }

        public static bool operator ==(ScanCode left, ScanCode right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ScanCode left, ScanCode right)
        {
            return !left.Equals(right);
        }
    }
}
