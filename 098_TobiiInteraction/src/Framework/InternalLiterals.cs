using System;

namespace Tobii.Interaction.Framework
{
    /// <summary>
    /// This class defines private literals used internally.
    /// </summary>
    [CLSCompliant(true)]
    public class InternalLiterals
    {
        /// <summary>
        /// The non authoritative window ids
        /// </summary>
        public const string NonAuthoritativeWindowIds = "NonAuthoritativeWindowIds";

        /// <summary>
        /// The focused top level window in the active process
        /// </summary>
        public const string FocusedTopLevelWindow = "FocusedTopLevelWindow";

        /// <summary>
        /// Whether this window is the focused top level window
        /// </summary>
        public const string IsFocusedTopLevelWindow = "IsFocusedTopLevelWindow";

        /// <summary>
        /// The is cancelled flag
        /// </summary>
        public const string IsCancelled = "IsCancelled";

        /// <summary>
        /// The terminate gaze point windows internal command
        /// </summary>
        public const string TerminateGxWindows = "TerminateGxWindows";

        /// <summary>
        /// The terminate gaze point server internal command.
        /// </summary>
        public const string TerminateGxServer = @"Global\TerminateGxServer";

        /// <summary>
        /// The statepath at which client can subscribe for a ShuttingDown signal from the server.
        /// </summary>
        public const string ShuttingDownStatePath = "signal.ShuttingDown";

        /// <summary>
        /// The eye position from screen center in mm.
        /// </summary>
        public const string EyePositionFromScreenCenterMM = "EyePositionFromScreenCenterMM";

        /// <summary>
        /// The eye position in track box in normalized coordinates.
        /// </summary>
        public const string EyePositionInTrackBoxNormalized = "EyePositionInTrackBoxNormalized";

        /// <summary>
        /// The gaze point from screen center in mm.
        /// </summary>
        public const string GazePointFromScreenCenterMM = "GazePointFromScreenCenterMM";

        /// <summary>
        /// The gaze point on display in normalized coordinates.
        /// </summary>
        public const string GazePointOnDisplayNormalized = "GazePointOnDisplayNormalized";

        /// <summary>
        /// The bottom left corner.
        /// </summary>
        public const string BottomLeft = "BottomLeft";

        /// <summary>
        /// The top left corner.
        /// </summary>
        public const string TopLeft = "TopLeft";

        /// <summary>
        /// The top right corner.
        /// </summary>
        public const string TopRight = "TopRight";

        /// <summary>
        /// The screen bounds in mm.
        /// </summary>
        public const string ScreenBoundsMm = "ScreenBoundsMm";

        /// <summary>
        /// The screen bounds in pixels.
        /// </summary>
        public const string ScreenBoundsPixels = "ScreenBoundsPixels";

        /// <summary>
        /// The eyes configured and with gaze attribute path.
        /// </summary>
        public const string ConfiguredEyesWithGaze = "ConfiguredEyesWithGaze";

        /// <summary>
        /// The configured eyes with gaze none attribute path.
        /// </summary>
        public const string ConfiguredEyesWithGazeNone = "ConfiguredEyesWithGazeNone";

        /// <summary>
        /// The configured eyes with gaze both attribute path.
        /// </summary>
        public const string ConfiguredEyesWithGazeBoth = "ConfiguredEyesWithGazeBoth";

        /// <summary>
        /// The configured eyes with gaze left attribute path.
        /// </summary>
        public const string ConfiguredEyesWithGazeLeft = "ConfiguredEyesWithGazeLeft";

        /// <summary>
        /// The configured eyes with gaze right attribute path.
        /// </summary>
        public const string ConfiguredEyesWithGazeRight = "ConfiguredEyesWithGazeRight";

        /// <summary>
        /// The detected eyes attribute path.
        /// </summary>
        public const string DetectedEyes = "DetectedEyes";

        /// <summary>
        /// The detected eyes none attribute path.
        /// </summary>
        public const string DetectedEyesNone = "DetectedEyesNone";

        /// <summary>
        /// The detected eyes both attribute path.
        /// </summary>
        public const string DetectedEyesBoth = "DetectedEyesBoth";

        /// <summary>
        /// The detected eyes left attribute path.
        /// </summary>
        public const string DetectedEyesLeft = "DetectedEyesLeft";

        /// <summary>
        /// The detected eyes right attribute path.
        /// </summary>
        public const string DetectedEyesRight = "DetectedEyesRight";

        /// <summary>
        /// The zoom direction.
        /// </summary>
        public const string ZoomDirection = "ZoomDirection";

        /// <summary>
        /// The x-coordinate of the zoom point.
        /// </summary>
        public const string ZoomGazePointX = "ZoomGazePointX";

        /// <summary>
        /// The y-coordinate of the zoom point.
        /// </summary>
        public const string ZoomGazePointY = "ZoomGazePointY";

        /// <summary>
        /// Whether the left eye is tracked.
        /// </summary>
        public const string LeftEyeTracked = "LeftEyeTracked";

        /// <summary>
        /// Whether the right eye is tracked.
        /// </summary>
        public const string RightEyeTracked = "RightEyeTracked";

        /// <summary>
        /// List of client processIds.
        /// </summary>
        public const string ClientProcessIds = "ClientProcessIds";
    }

}
