/*
 * Shared file-name strings, exposed as static readonly fields rather than compile-time constants.
 */
namespace Tobii.Tech.NETCommon.IO
{
    public static class TobiiFileNameHelper
    {
        public static readonly string SystemConfigurationFileName = "tobii_system_configuration";
        public static readonly string TemporaryAcceptEulaFileName = "EulaHasBeenAccepted.txt";
    }
}
