/*
 * Represents a four-part version number (major, minor, build, private) as an immutable value that
 * can be parsed from a dotted string, ordered, compared for equality and printed in full or
 * shortened form. Ordering compares the parts left to right, and equality and all six operators go
 * through CompareTo, so they always agree with it. Zero is the default all-zero token.
 */
using System;
using System.Linq;

namespace Tobii.EyeX.Interaction.Core.Processes
{

    /// <summary>
    ///   Structure that represents the available version token information for the process
    /// </summary>
    public struct ProcessVersionToken : IComparable<ProcessVersionToken>, IEquatable<ProcessVersionToken>
    {

        public static readonly ProcessVersionToken Zero = new ProcessVersionToken();

        private readonly int _value1;
        private readonly int _value2;
        private readonly int _value3;
        private readonly int _value4;


        public ProcessVersionToken(int major, int minor, int build, int @private) : this()
        {
            _value1 = major;
            _value2 = minor;
            _value3 = build;
            _value4 = @private;
        }

        public int Major => _value1;

        public int Minor => _value2;

        public int Build => _value3;

        public int Private => _value4;

        public int CompareTo(ProcessVersionToken other)
        {
            var result = _value1.CompareTo(other._value1);
            if (result != 0) return result;

            result = _value2.CompareTo(other._value2);
            if (result != 0) return result;

            result = _value3.CompareTo(other._value3);
            if (result != 0) return result;

            return _value4.CompareTo(other._value4);
        }

        public bool Equals(ProcessVersionToken other)
        {
            return CompareTo(other) == 0;
        }

        public string ToShortString()
        {

            var result = string.Empty;

            if (Private > 0)
            {
                result = $".{Private}" + result;
            }

            if (Build > 0 || result.Length > 0)
            {
                result = $".{Build}" + result;
            }

            if (Minor > 0 || result.Length > 0)
            {
                result = $".{Minor}" + result;
            }

            return $"{Major}" + result;
        }

        /// <summary>
        /// Returns false for null or another type.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ProcessVersionToken other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Weighted sum of the four parts; equal tokens have equal parts and therefore equal
            // hashes.
            return 0 + 37 * _value1 + 373 * _value2 + 3701 * _value3 + 997 * _value4;
        }

        public override string ToString()
        {
            return $"{Major}.{Minor}.{Build}.{Private}";
        }

        public static ProcessVersionToken Parse(string version)
        {
            // Both null and empty input throw ArgumentNullException.
            if (string.IsNullOrEmpty(version))
                throw new ArgumentNullException(nameof(version));

            int[] values;
            // A string with no dot goes through TryParse, so a bad value gives an
            // ArgumentException; dotted strings use int.Parse per part, which throws
            // FormatException for a non-numeric part such as the empty one in "1..2".
            if (version.IndexOf(".", StringComparison.Ordinal) < 0)
            {
                bool res = int.TryParse(version, out int val);
                if (!res)
                {
                    throw new ArgumentException("Invalid version string", nameof(version));
                }
                values = new []{ val };
            }
            else
            {
                values = version.Split('.').Select(int.Parse).ToArray();
            }

            int value1 = 0;
            int value2 = 0;
            int value3 = 0;
            int value4 = 0;

            for (int i = 0; i < values.Length; i++)
            {
                if (i == 0) value1 = values[i];
                if (i == 1) value2 = values[i];
                if (i == 2) value3 = values[i];
                if (i == 3) value4 = values[i];
            }

            return new ProcessVersionToken(value1, value2, value3, value4);
        }

        public static bool operator ==(ProcessVersionToken left, ProcessVersionToken right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ProcessVersionToken left, ProcessVersionToken right)
        {
            return !left.Equals(right);
        }

        public static bool operator >(ProcessVersionToken left, ProcessVersionToken right)
        {
            return left.CompareTo(right) > 0;
        }

        public static bool operator >=(ProcessVersionToken left, ProcessVersionToken right)
        {
            return left.CompareTo(right) >= 0;
        }

        public static bool operator <(ProcessVersionToken left, ProcessVersionToken right)
        {
            return left.CompareTo(right) < 0;
        }

        public static bool operator <=(ProcessVersionToken left, ProcessVersionToken right)
        {
            return left.CompareTo(right) <= 0;
        }
    }
}
