/*
 * Packs major.minor.revision versions into one integer, three decimal digits per part, and reads
 * assembly file versions to feed it. Compute(string) splits and parses, Compute(int, int, int)
 * range-checks and packs, and AreCompatible compares packed values.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Tobii.Statistics.Client.Common
{
    public static class Version
    {
        public const int Factor = 1000;
        public const int Revision = 1;
        /// <summary>
        /// Place values are revision ×1, minor ×1000 and major ×1,000,000, so parts below Factor
        /// never overlap.
        /// </summary>
        public const int Minor = Factor * Revision;
        public const int Major = Factor * Minor;

        [Obsolete]
        public static string VersionStringFromRootAssembly
        {
            get
            {
                // Stack frames run from innermost to outermost, so the last distinct assembly is
                // the one owning the outermost frame on this thread.
                var assembly = new StackTrace().GetFrames().Select(f => f.GetMethod().ReflectedType.Assembly).Distinct().Last();
                return FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion;
            }
        }

        public static string VersionStringFromStatisticsDLL
        {
            get
            {
                return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }
        }

        [Obsolete]
        public static int FromRootAssembly
        {
            get
            {
                return Compute(VersionStringFromRootAssembly);
            }
        }

        public static int FromMyAssembly
        {
            // NoInlining keeps this getter a real stack frame, so GetCallingAssembly reports the
            // assembly that read the property.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Compute(FileVersionInfo.GetVersionInfo(Assembly.GetCallingAssembly().Location).FileVersion);
            }
        }

        public static int StatisticsDLL
        {
            get
            {
                return Compute(VersionStringFromStatisticsDLL);
            }
        }


        // converts 1.0.0 to integer
        public static int Compute(string version)
        {
            var els = version.Split('.');
            if (els.Length < 2)
                throw new Exception(string.Format("Version string {0} cannot be parsed, missing dots.", version));

            int major = int.Parse(els[0]);
            int minor = int.Parse(els[1]);
            int revision = 0;
            if (els.Length >= 3)
                revision = int.Parse(els[2]);

            return Compute(major, minor, revision);
        }

        public static int Compute(int major, int minor, int revision = 0)
        {
            var o = 0;
            var versionString = $"{major}.{minor}.{revision}";
            if (major < 0 || minor < 0 || revision < 0)
                throw new Exception("Versions must be positive.");
            if (major >= Factor || minor >= Factor || revision >= Factor)
                throw new Exception($"Versions must be <{Factor}. Was: {versionString}");
            // For example, 1.2.3 gives 1,000,000 + 2,000 + 3 = 1,002,003, and the largest allowed
            // value, 999.999.999, still fits in an int.
            o += Major * major;
            o += Minor * minor;
            o += Revision * revision;
            return o;
        }

        public static bool AreCompatible(int versionA, int versionB)
        {
            // Dividing by Factor keeps major and minor together: 1,002,003 / 1000 = 1002, so 1.2.x
            // and 1.3.x give 1002 and 1003 and do not match.
            var majorA = versionA / Factor;
            var majorB = versionB / Factor;
            var areCompatible = majorA == majorB;
            return areCompatible;
        }
    }
}
