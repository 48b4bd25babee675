/*
 * Actions a command can request; the client's named methods use the first seven, and the rest only
 * through TryAction.
 */
namespace Tobii.EyeTracking.Integration.Framework.Internal
{
    public enum TestAction
    {
        PingTestModule,
        Click,
        GetTestModuleState,
        GetItemStateBy,
        MatchText,
        RaiseEvent,
        SetValue,
        SetLocalSettings,
        GetLocalSetting,
        SetDeviceState,
        GetCalibrationState,
    }
}
