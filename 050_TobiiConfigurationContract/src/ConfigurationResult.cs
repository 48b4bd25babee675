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
        ConfigurationError,

        // Other names the configuration program's flows use for the same exit codes.
        Cancelled = Aborted,
        Error = ConfigurationError,
        Failed = ConfigurationError,
        Fail = ConfigurationError
    };
}
