using Microsoft.Win32;

namespace Tobii.Tech.NETCommon.Eula
{
    public static class Eula
    {
        /// <summary>
        /// Per-user hive, so each Windows user has their own recorded installed and accepted
        /// versions.
        /// </summary>
        public const RegistryHive Hive = RegistryHive.CurrentUser;
        public const RegistryView View = RegistryView.Default;
        public const string RegistrySubKey = "SOFTWARE\\Tobii\\EULA";
        public const string AcceptedVersionField = "AcceptedEulaVersion";
        public const string InstalledVersionField = "InstalledEulaVersion";

        /// <summary>
        /// This parses the version strings and returns if the installed EULA is accepted.
        /// </summary>
        public static bool IsEulaAccepted(string installedEulaVersion, string acceptedEulaVersion, System.Action<System.Exception, string> parseErrorHandler)
        {
            // Both strings are parsed before comparing, so a bad value in either one is reported
            // to the handler.
            return IsEulaAccepted(TryParseEulaVersion(installedEulaVersion, "Installed", parseErrorHandler),
                                  TryParseEulaVersion(acceptedEulaVersion, "Accepted", parseErrorHandler));
        }

        /// <summary>
        /// This checks if the resulting parsed versions have been accepted and can be used.
        /// </summary>
        public static bool IsEulaAccepted(EulaVersion installedVersion, EulaVersion acceptedVersion)
        {
            // If an installed version has not been found, there is something wrong with the install that should have been resolved at uninstall.
            if (installedVersion == null)
            {
                return false;
            }

            // If there is no accepted version, the EULA has not been accepted
            if (acceptedVersion == null)
            {
                return false;
            }

            // If the accepted version is greater than or equal to the installed version, the EULA has been accepted.
            return acceptedVersion >= installedVersion;
        }

        /// <summary>
        /// A null string returns null without reaching the handler. A string that fails to parse is
        /// reported and also yields null, so both cases count as not accepted.
        /// </summary>
        private static EulaVersion TryParseEulaVersion(string versionString, string versionNameForErrorMessage, System.Action<System.Exception, string> parseErrorHandler)
        {
            // Don't parse null string
            if (versionString == null)
            {
                return null;
            }

            // Parse the string
            EulaVersion result = null;
            try
            {
                result = EulaVersion.Parse(versionString);
            }
            catch (System.Exception e)
            {
                parseErrorHandler(e, $"Parse failed for invalid {versionNameForErrorMessage} EULA version: '{versionString}'");
            }
            return result;
        }

        public static EulaVersion CurrentVersion = EulaVersion.Version(3, 0, 0);
    }
}
