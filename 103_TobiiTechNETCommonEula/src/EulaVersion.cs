/*
 * Represents a EULA version of up to four integer parts and supports parsing, ordering, equality,
 * hashing and text output. Numeric values go through MakeArray, which drops trailing zero parts,
 * while Parse keeps every part as written. The part getters read missing parts as 0, so both
 * shapes compare alike: Version(3) and Parse("3.0") are equal. Every comparison operator and
 * Equals route through Compare and CompareTo, which order a null version below any non-null one.
 * TryParse wraps Parse and turns any failure into null.
 */
using System;
using System.Linq;
using System.Text;

namespace Tobii.Tech.NETCommon.Eula
{
    public sealed class EulaVersion : IEquatable<EulaVersion>, IComparable<EulaVersion>
    {
        /// <summary>
        /// Built from all zeros, so MakeArray gives an empty array and ToString prints "0".
        /// </summary>
        public static readonly EulaVersion Zero = new EulaVersion(0, 0, 0, 0);
        /// <summary>
        /// Holds one to four parts, or none, and may end in zeros when built by Parse; read it
        /// through the getters, never by index.
        /// </summary>
        private readonly int[] _version;

        /// <summary>
        /// MakeArray trims trailing zeros first, so Version(3, 0, 0) stores just [3].
        /// </summary>
        public EulaVersion(int major = 0, int minor = 0, int patch = 0, int tweak = 0)
            : this(MakeArray(major, minor, patch, tweak))
        {
        }

        public EulaVersion(int[] version)
        {
            // A null array throws here when Length is read, before this check.
            if (version.Length > 4)
            {
                throw new Exception("Invalid format, maximum 4 version numbers supported");
            }

            // Stores the caller's array itself rather than a copy.
            _version = version;
        }

        public int Major
        {
            // Padding missing parts with 0 lets arrays of different lengths compare part by part.
            get
            {
                // Default version? return 0
                if (_version.Length == 0)
                {
                    return 0;
                }

                // First part is the major
                return _version[0];
            }
        }

        public int Minor
        {
            get
            {
                // Default or major only? return 0
                if (_version.Length <= 1)
                {
                    return 0;
                }

                // Second part is the minor
                return _version[1];
            }
        }

        public int Patch
        {
            get
            {
                // Default, major or major.minor only? return 0
                if (_version.Length <= 2)
                {
                    return 0;
                }

                // Third part is the patch
                return _version[2];
            }
        }

        public int Tweak
        {
            get
            {
                // Default, major.minor or major only? return 0
                if (_version.Length <= 3)
                {
                    return 0;
                }

                // Fourth part is the tweak
                return _version[3];
            }
        }

        public static EulaVersion Version(int major = 0, int minor = 0, int patch = 0, int tweak = 0)
        {
            return new EulaVersion(major, minor, patch, tweak);
        }

        /// <summary>
        /// Parse the EULA version, fails if in invalid form.
        /// </summary>
        public static EulaVersion Parse(string value)
        {
            // Parse the strings to numbers, this throws on invalid numbers..
            return new EulaVersion(value.Split('.').Select(ParseInt).ToArray());
        }

        /// <summary>
        /// Try parsing the EULA version, fails silently, returning null if the string is in invalid form.
        /// </summary>
        public static EulaVersion TryParse(string value)
        {
            // Parse would throw on null when it calls Split, so null is caught here.
            if (value == null)
            {
                return null;
            }

            try
            {
                // Catches an empty segment from "" or "3..0", text such as "3.x", too many parts,
                // or a number out of int range.
                return Parse(value);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool operator ==(EulaVersion a, EulaVersion b)
        {
            // Compare handles null on either side, so these operators never throw on null
            // operands.
            return Compare(a, b) == 0;
        }

        public static bool operator !=(EulaVersion a, EulaVersion b)
        {
            return !(a == b);
        }

        public static bool operator >(EulaVersion a, EulaVersion b)
        {
            return Compare(a, b) > 0;
        }

        public static bool operator <(EulaVersion a, EulaVersion b)
        {
            return Compare(a, b) < 0;
        }

        public static bool operator >=(EulaVersion a, EulaVersion b)
        {
            return Compare(a, b) >= 0;
        }

        public static bool operator <=(EulaVersion a, EulaVersion b)
        {
            return Compare(a, b) <= 0;
        }

        public int CompareTo(EulaVersion other)
        {
            // The object cast skips the overloaded == operator, which would call back into Compare
            // and then CompareTo again.
            if ((object)other == null)
            {
                return 1;
            }

            // Stops at the first part that differs: 3.1.0 against 3.0.5 gives Minor 1 - 0 = 1, so
            // the left one is greater.
            int result = this.Major - other.Major;
            if (result != 0)
            {
                return result;
            }

            result = this.Minor - other.Minor;
            if (result != 0)
            {
                return result;
            }

            return this.Patch - other.Patch;
        }

        public static int Compare(EulaVersion a, EulaVersion b)
        {
            // A null a sorts below a non-null b, and two nulls are equal; a non-null a with a null
            // b returns 1 from CompareTo.
            if ((object)a == null)
            {
                if ((object)b != null)
                {
                    return -1;
                }
                return 0;
            }

            return a.CompareTo(b);
        }

        public bool Equals(EulaVersion other)
        {
            return CompareTo(other) == 0;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // A different runtime type returns false before the cast can throw.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((EulaVersion)obj);
        }

        public override int GetHashCode()
        {
            if (_version == null)
            {
                return 0;
            }

            unchecked
            {
                // Hashes the padded getters, not the raw array, so [3] and [3,0] hash alike,
                // matching Equals; unchecked lets the multiply wrap instead of throwing.
                int[] parts = { Major, Minor, Patch };
                int hash = 17;
                for (int i = 2; i >= 0; --i)
                {
                    hash = hash * 31 + parts[i].GetHashCode();
                }
                return hash;
            }
        }

        public override string ToString()
        {
            if (_version == null || _version.Length == 0)
            {
                return 0.ToString();
            }

            // Counts zero parts not yet written; they are written only when a later non-zero part
            // follows, so trailing zeros are dropped.
            int skipped = 0;
            StringBuilder result = new StringBuilder();
            foreach (int v in _version)
            {
                skipped = AppendVersion(v, result, skipped);
            }

            return result.ToString();
        }

        private int AppendVersion(int v, StringBuilder sb, int skipped)
        {
            // Holds the zero back: for [1,0,2], the 0 raises skipped to 1, then 2 writes ".0.2",
            // giving "1.0.2".
            if (v == 0)
            {
                return skipped + 1;
            }

            // The dot goes in only after something has been written, so [0,1] gives "0.1" with no
            // leading dot.
            if (sb.Length != 0)
            {
                sb.Append('.');
            }

            for (int i = 0; i < skipped; ++i)
            {
                sb.Append("0.");
            }

            sb.Append(v);
            return 0;
        }

        private static int[] MakeArray(int major = 0, int minor = 0, int patch = 0, int tweak = 0)
        {
            // Keeps everything up to the last non-zero part: (1,0,2,0) gives [1,0,2].
            if (tweak != 0)
            {
                return new int[] {major, minor, patch, tweak};
            }

            if (patch != 0)
            {
                return new int[] {major, minor, patch};
            }

            if (minor != 0)
            {
                return new int[] {major, minor};
            }

            if (major != 0)
            {
                return new int[] {major};
            }

            return new int[] {};
        }

        private static int ParseInt(string value)
        {
            try
            {
                // The failure is rethrown as an Exception that carries the message, the bad text
                // and the original error; Parse lets it reach its caller.
                return int.Parse(value);
            }
            catch (Exception e)
            {
                throw new Exception($"Parse failed: '{e.Message}'. {value}' is not a valid number. Check https://semver.org/ for valid form.", e);
            }
        }
    }
}
