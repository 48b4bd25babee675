namespace Tobii.EyeX.Server.Common
{
    /// <summary>
    /// Internal actions such as debug, visualisation and recording or replay controls.
    /// </summary>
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
    }
}
