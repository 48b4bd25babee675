namespace Tobii.Configuration.Contract
{
    public enum ConfigurationResult
    {
        /// <summary>
        /// Zero marks success; every other value is a failure kind.
        /// </summary>
        Success = 0,
        ArgumentError,
        Aborted,
        ConfigurationError
    };
}
