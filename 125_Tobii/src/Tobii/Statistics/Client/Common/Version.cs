/*
 * Packs a major.minor.revision version into one int as major × 1,000,000 + minor × 1,000 +
 * revision, and reads assembly file versions to feed that packing. String versions are split on
 * dots and parsed, then each part is checked to lie in 0..999. Two packed values count as
 * compatible when they agree after the revision is dropped. The properties differ only in which
 * assembly's file version they read.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Tobii.Statistics.Client.Common
{
    public static class Version
    {
        /// <summary>
        /// Each part must stay below this bound so it cannot spill into the next part's digits;
        /// 999.999.999 packs to 999,999,999, which still fits an int.
        /// </summary>
        public const int Factor = 1000; // higher factor allows for more minor/revision numbers.
        public const int Revision = 1;
        public const int Minor = 1000;
        public const int Major = 1000 * 1000;

        [Obsolete]
        public static string VersionStringFromRootAssembly
        {
            get
            {
                // Collects the distinct assemblies of all frames on the current stack and takes
                // the last one, which owns the outermost frame.
                var callingAssemblies = new StackTrace().GetFrames().Select(f => f.GetMethod().ReflectedType.Assembly).Distinct();
                var fileVersionInfo = FileVersionInfo.GetVersionInfo(callingAssemblies.Last().Location);
                return fileVersionInfo.FileVersion;
            }
        }

        public static string VersionStringFromStatisticsDLL
        {
            get
            {
                var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                return fileVersionInfo.FileVersion;
            }
        }

        [Obsolete]
        public static int FromRootAssembly
        {
            get
            {
                return Version.Compute(VersionStringFromRootAssembly);
            }
        }

        public static int FromMyAssembly
        {
            [MethodImpl(MethodImplOptions.NoInlining)] // In order for the stacktrace to be correct
            get
            {
                var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetCallingAssembly().Location);
                return Version.Compute(fileVersionInfo.FileVersion);
            }
        }

        public static int StatisticsDLL
        {
            get { return Version.Compute(VersionStringFromStatisticsDLL);  }
        }


        public static int Compute(string version)
        {
            var versions = version.Split('.');
            if (versions.Length < 2)
            {
                throw new Exception(String.Format("Version string {0} cannot be parsed, missing dots.", version));
            }
            
            var major = int.Parse(versions[0]);
            var minor = int.Parse(versions[1]);
            var rev = 0;
            if (versions.Length >= 3)
            {
                rev = int.Parse(versions[2]);
            }
            return Compute(major, minor, rev);
        }

        public static int Compute(int major, int minor, int revision = 0)
        {
            var version = 0;

            var text = String.Format("{0}.{1}.{2}", major, minor, revision);

            if (major < 0 || minor < 0 || revision < 0)
            {
                throw new Exception("Versions must be positive.");
            }

            if (major >= Factor || minor >= Factor || revision >= Factor) {
                throw new Exception("Versions must be <" + Factor + ". Was: " + text);
            }

            version += Major * major;
            version += Minor * minor;
            version += revision;
            return version;
        }

        public static bool AreCompatible(int versionA, int versionB)
        {
            // Dividing by 1,000 keeps major × 1,000 + minor, so 2,005,007 and 2,005,999 both give
            // 2005 and match, while 2,006,000 gives 2006 and does not.
            var majorA = versionA / Minor;
            var majorB = versionB / Minor;
            return majorA == majorB;
        }
    }
}
