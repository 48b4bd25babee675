/*
 * Lists the command kinds, numbered 1 to 17 with no gaps. Because the values are explicit,
 * renumbering or reordering entries changes what each integer means.
 */
namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Describes the type of command.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum CommandType
    {
        ExecuteAction = 1,
        SetState = 2,
        GetState = 3,
        RegisterStateObserver = 4,
        UnregisterStateObserver = 5,
        CommitSnapshot = 6,
        EnableBuiltinKeys = 7,
        DisableBuiltinKeys = 8,
        ClientConnection = 9,
        LaunchEyeTrackingControlPanel = 10,
        RegisterQueryHandler = 11,
        UnregisterQueryHandler = 12,
        DiagnosticsRequest = 13,
        LaunchConfigurationTool = 14,
        SetCurrentProfile = 15,
        DeleteProfile = 16,
        ClientProcessIdList = 17
    }
}
