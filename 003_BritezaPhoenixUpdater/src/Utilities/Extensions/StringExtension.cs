/*
 * Version and blank-string helpers. A local build is recognised by the marker number 65534, either
 * in the revision of a Version or at the end of a version string.
 */
using System;
using System.Globalization;

namespace Briteza.Phoenix.Updater.Utilities.Extensions
{
    public static class StringExtension
    {
        private const int LocalBuildVersionId = 65534;
        private static readonly string LocalBuildVersionIdString = LocalBuildVersionId.ToString(CultureInfo.InvariantCulture);

        public static bool IsWhitespace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static bool IsNotWhitespace(this string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        public static bool IsLocalBuildVersion(this string value)
        {
            // Text match on the suffix, e.g. "1.2.3.65534" gives true.
            return !string.IsNullOrWhiteSpace(value) && value.EndsWith(LocalBuildVersionIdString, true, CultureInfo.InvariantCulture);
        }

        public static bool IsLocalBuildVersion(this Version value)
        {
            return value != null && value.Revision == LocalBuildVersionId;
        }

        public static Version ToVersion(this string value)
        {
            // Unparseable or null input gives 0.0 rather than throwing.
            if (!Version.TryParse(value, out var version))
                return new Version();

            return version;
        }

        public static Version ToSemanticVersion(this string value)
        {
            if (!Version.TryParse(value, out var version))
                return new Version();

            return new Version(version.Major, version.Minor, Math.Max(0, version.Build));
        }

        public static Version ToSemanticVersion(this Version version)
        {
            // Null gives 0.0.
            if (version == null)
                return new Version();

            return new Version(version.Major, version.Minor, Math.Max(0, version.Build));
        }
    }
}
