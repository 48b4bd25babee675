namespace Briteza.Bundle.Models
{
    /// <summary>
    /// Why an installation failed; a silent run exits with the value, and the UI shows the
    /// "ErrorCode.&lt;name&gt;" resource. Each step has its own range.
    /// </summary>
    public enum ErrorCode
    {
        Success = 0,
        Unknown = 1,

        ExtractResourcesNoResources = 100,
        ExtractResourcesUnknown = 101,

        UnpackPackageNotFound = 200,
        UnpackUnknown = 201,

        FileExecutionFoundNoFiles = 300,
        FileExecutionFailed = 301,
        FileExecutionUnknown = 302,

        PermissionsTargetNotFound = 400,
        PermissionsUnknown = 401,

        CheckCpuIsArmCpu = 500,
        CheckCpuUnknown = 501,

        CheckProhibitedAppTgisInstalled = 600,
        CheckProhibitedAppWindowsControl2Installed = 601,
        CheckProhibitedAppGazePointInstalled = 602,
        CheckProhibitedAppTetCoreInstalled = 603,
        CheckProhibitedAppUnknown = 604
    }
}
