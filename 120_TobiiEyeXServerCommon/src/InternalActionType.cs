/*
 * Enumerates internal commands for debug visualization, guest calibration, recording and replay
 * control, console output and debug keys. Members take implicit sequential values, so inserting
 * one renumbers every member after it. The trailing members are aliases that share earlier values,
 * so a switch cannot have case labels for both an alias and its target, and ToString on such a
 * value may return either name.
 */
namespace Tobii.EyeX.Server.Common
{
    public enum InternalActionType
    {
        ToggleGazeVisualization,
        SwitchToGuestProfileAndCalibrate,
        ToggleStickyGazePoint,
        ToggleWorldVisualizer,
        LineateConsole,
        StartRecording,
        StopRecording,
        StartReplay,
        StopReplay,
        StepForwardReplay,
        RewindReplayMs,
        RewindReplayToStart,
        DebugKeyPressed,

        // The engine's (036) further keyboard actions.
        StartUserCalibration,
        ResetCalibration,
        SoftResetCalibration,
        ToggleScreenShift,
        SaveRecording,
        SaveReplay,
        AdvanceRecording,
        RegressRecording,
        StartStopRecording,
        StartStopPlayback,
        SavePos,

        // The names the engine's keyboard handler and internal command node (036) use.
        ToggleDebugMode = ToggleGazeVisualization,
        ToggleDebugModeClick = ToggleStickyGazePoint,
        TestDebugKeyIntegration = DebugKeyPressed,
        Debug = DebugKeyPressed,
        GuestCalibration = SwitchToGuestProfileAndCalibrate,
        RewindReplay = RewindReplayMs,
        RewindReplayBeginning = RewindReplayToStart,
        WriteToConsole = LineateConsole,
    }
}
