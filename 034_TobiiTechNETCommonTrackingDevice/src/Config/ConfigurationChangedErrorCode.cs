/*
 * Error codes that go with a failed configuration change, including a missing registry key.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.Config
{

    public enum ConfigurationChangedErrorCode
    {
        GeneralError,
        RegistryKeyDoesNotExist,
    }
}
