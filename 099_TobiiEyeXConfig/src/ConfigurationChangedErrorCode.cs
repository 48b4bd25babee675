/*
 * Two error codes; implicit numbering makes GeneralError 0 and RegistryKeyDoesNotExist 1.
 */
namespace Tobii.EyeX.Config
{
    public enum ConfigurationChangedErrorCode
    {
        GeneralError,
        RegistryKeyDoesNotExist,
    }
}
