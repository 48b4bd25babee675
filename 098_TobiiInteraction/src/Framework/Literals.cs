using System;

namespace Tobii.Interaction.Framework
{
    /// <summary>
    /// Defines common literal names used throughout the interaction engine. 
    /// </summary>
    [CLSCompliant(true)]
    public class Literals
    {
        /// <summary>
        /// The header
        /// </summary>
        public const string Header = "Header";

        /// <summary>
        /// The body
        /// </summary>
        public const string Body = "Body";

        /// <summary>
        /// The identity
        /// </summary>
        public const string Id = "Id";

        /// <summary>
        /// The process identity
        /// </summary>
        public const string ProcessId = "ProcessId";

        /// <summary>
        /// The reference identifier
        /// </summary>
        public const string AgentId = "AgentId";

        /// <summary>
        /// The target process identity
        /// </summary>
        public const string TargetProcessId = "TargetProcessId";

        /// <summary>
        /// The client mode
        /// </summary>
        public const string ClientMode = "ClientMode";

        /// <summary>
        /// The type
        /// </summary>
        public const string Type = "Type";

        /// <summary>
        /// The timestamp
        /// </summary>
        public const string Timestamp = "Timestamp";

        /// <summary>
        /// The data
        /// </summary>
        public const string Data = "Data";

        /// <summary>
        /// The parameters
        /// </summary>
        public const string Parameters = "Parameters";

        /// <summary>
        /// The x
        /// </summary>
        public const string X = "X";

        /// <summary>
        /// The y
        /// </summary>
        public const string Y = "Y";

        /// <summary>
        /// The z
        /// </summary>
        public const string Z = "Z";

        /// <summary>
        /// The URI
        /// </summary>
        public const string Uri = "Uri";

        /// <summary>
        /// The bounds
        /// </summary>
        public const string Bounds = "Bounds";

        /// <summary>
        /// The bounds type
        /// </summary>
        public const string BoundsType = "BoundsType";

        /// <summary>
        /// The none
        /// </summary>
        public const string None = "None";

        /// <summary>
        /// The rectangular
        /// </summary>
        public const string Rectangular = "Rectangular";

        /// <summary>
        /// The top
        /// </summary>
        public const string Top = "Top";

        /// <summary>
        /// The left
        /// </summary>
        public const string Left = "Left";

        /// <summary>
        /// The right
        /// </summary>
        public const string Right = "Right";

        /// <summary>
        /// The bottom
        /// </summary>
        public const string Bottom = "Bottom";

        /// <summary>
        /// The width
        /// </summary>
        public const string Width = "Width";

        /// <summary>
        /// The height
        /// </summary>
        public const string Height = "Height";

        /// <summary>
        /// The root identifier
        /// </summary>
        public const string RootId = "_RootId";

        /// <summary>
        /// The global interactor window identifier
        /// </summary>
        public const string GlobalInteractorWindowId = "GlobalInteractorWindowId";

        /// <summary>
        /// The mask
        /// </summary>
        public const string Mask = "Mask";

        /// <summary>
        /// The mask identifier
        /// </summary>
        public const string MaskId = "MaskId";

        /// <summary>
        /// The mask bounds
        /// </summary>
        public const string MaskBounds = "MaskBounds";

        /// <summary>
        /// The virtual window identity
        /// </summary>
        public const string VirtualWindowId = "_VWId";

        /// <summary>
        /// The virtual window prefix
        /// </summary>
        public const string VirtualWindowPrefix = "_VW/";

        /// <summary>
        /// The mask type
        /// </summary>
        public const string MaskType = "MaskType";

        /// <summary>
        /// The row count
        /// </summary>
        public const string RowCount = "RowCount";

        /// <summary>
        /// The column count
        /// </summary>
        public const string ColumnCount = "ColumnCount";

        /// <summary>
        /// The gaze point data mode
        /// </summary>
        public const string GazePointDataMode = "GazePointDataMode";

        /// <summary>
        /// The gaze point data event type
        /// </summary>
        public const string GazePointDataEventType = "GazePointDataEventType";

        /// <summary>
        /// The activatable event type
        /// </summary>
        public const string ActivatableEventType = "ActivatableEventType";

        /// <summary>
        /// The has activation focus
        /// </summary>
        public const string HasActivationFocus = "HasActivationFocus";

        /// <summary>
        /// The has tentative activation focus
        /// </summary>
        public const string HasTentativeActivationFocus = "HasTentativeActivationFocus";

        /// <summary>
        /// The is activated
        /// </summary>
        public const string IsActivated = "IsActivated";

        /// <summary>
        /// The is tentative focus enabled
        /// </summary>
        public const string IsTentativeFocusEnabled = "IsTentativeFocusEnabled";

        /// <summary>
        /// The is small item detection enabled
        /// </summary>
        public const string IsSmallItemDetectionEnabled = "IsSmallItemDetectionEnabled";

        /// <summary>
        /// The fixation data mode
        /// </summary>
        public const string FixationDataMode = "FixationDataMode";

        /// <summary>
        /// The fixation data event type
        /// </summary>
        public const string FixationDataEventType = "FixationDataEventType";
        
        /// <summary>
        /// The type of action event
        /// </summary>
        public const string ActionDataEventType = "ActionDataEventType";

        /// <summary>
        /// The activation missed
        /// </summary>
        public const string ActivationMissed = "ActivationMissed";

        /// <summary>
        /// The has gaze
        /// </summary>
        public const string HasGaze = "HasGaze";

        /// <summary>
        /// The gaze aware mode
        /// </summary>
        public const string GazeAwareMode = "GazeAwareMode";

        /// <summary>
        /// The delay time
        /// </summary>
        public const string DelayTime = "DelayTime";

        /// <summary>
        /// The quality
        /// </summary>
        public const string Quality = "Quality";

        /// <summary>
        /// The noise
        /// </summary>
        public const string Noise = "Noise";

        /// <summary>
        /// In saccade
        /// </summary>
        public const string InSaccade = "InSaccade";

        /// <summary>
        /// In fixation
        /// </summary>
        public const string InFixation = "InFixation";

        /// <summary>
        /// The left eye position
        /// </summary>
        public const string LeftEyePosition = "LeftEyePosition";

        /// <summary>
        /// The right eye position
        /// </summary>
        public const string RightEyePosition = "RightEyePosition";

        /// <summary>
        /// The left normalized eye position
        /// </summary>
        public const string LeftEyePositionNormalized = "LeftEyePositionNormalized";

        /// <summary>
        /// The right normalized eye position
        /// </summary>
        public const string RightEyePositionNormalized = "RightEyePositionNormalized";

        /// <summary>
        /// The has left eye position
        /// </summary>
        public const string HasLeftEyePosition = "HasLeftEyePosition";

        /// <summary>
        /// The has right eye position
        /// </summary>
        public const string HasRightEyePosition = "HasRightEyePosition";

        /// <summary>
        /// The has head position
        /// </summary>
        public const string HasHeadPosition = "HasHeadPosition";

        /// <summary>
        /// The head position
        /// </summary>
        public const string HeadPosition = "HeadPosition";

        /// <summary>
        /// The has head rotation
        /// </summary>
        public const string HasHeadRotation = "HasHeadRotation";

        /// <summary>
        /// The head rotation
        /// </summary>
        public const string HeadRotation = "HeadRotation";

        /// <summary>
        /// The has head rotation x
        /// </summary>
        public const string HasHeadRotationX = "HasHeadRotationX";

        /// <summary>
        /// The has head rotation y
        /// </summary>
        public const string HasHeadRotationY = "HasHeadRotationY";

        /// <summary>
        /// The has head rotation z
        /// </summary>
        public const string HasHeadRotationZ = "HasHeadRotationZ";

        /// <summary>
        /// The faces count
        /// </summary>
        public const string FacesCount = "FacesCount";

        /// <summary>
        /// The face one position
        /// </summary>
        public const string FaceOnePosition = "FaceOnePosition";

        /// <summary>
        /// The face two position
        /// </summary>
        public const string FaceTwoPosition = "FaceTwoPosition";

        /// <summary>
        /// The presence
        /// </summary>
        public const string Presence = "Presence";
        
        /// <summary>
        /// The panning X velocity
        /// </summary>
        public const string PanVelocityX = "PanVelocityX";
        
        /// <summary>
        /// The panning Y velocity
        /// </summary>
        public const string PanVelocityY = "PanVelocityY";

        /// <summary>
        /// The panning X step size
        /// </summary>
        public const string PanStepX = "PanStepX";

        /// <summary>
        /// The panning Y step size
        /// </summary>
        public const string PanStepY = "PanStepY";

        /// <summary>
        /// The panning step duration
        /// </summary>
        public const string PanStepDuration = "PanStepDuration";

        /// <summary>
        /// The pan hands free
        /// </summary>
        public const string PanHandsFree = "PanHandsFree";

        /// <summary>
        /// The panning profile
        /// </summary>
        public const string PanningProfile = "Profile";

        /// <summary>
        /// The pan directions available
        /// </summary>
        public const string PanDirectionsAvailable = "PanDirectionsAvailable";

        /// <summary>
        /// The peak velocity
        /// </summary>
        public const string PeakVelocity = "PeakVelocity";

        /// <summary>
        /// Adapt the inner pan zone to the viewport (no monitor span)
        /// </summary>
        public const string AdaptVelocityToViewport = "AdaptVelocityToViewport";

        /// <summary>
        /// The maximum allowed pan zone size relative to the screen width or height
        /// </summary>
        public const string MaxPanZoneRelativeSize = "MaxPanZoneRelativeSize";

        /// <summary>
        /// The maximum allowed pan zone size in pixels
        /// </summary>
        public const string MaxPanZoneSize = "MaxPanZoneSize";

        /// <summary>
        /// The pan zone size
        /// </summary>
        public const string PanZoneSize = "PanZoneSize";

        /// <summary>
        /// The event type of panning event data
        /// </summary>
        public const string PannableEventType = "PannableEventType";

        /// <summary>
        /// The non-occluding property
        /// </summary>
        public const string NonOccluding = "NonOccluding";

        /// <summary>
        /// The Z-Linked-to-window property
        /// </summary>
        public const string ZLinkedToWindow = "ZLinkedToWindow";

        /// <summary>
        /// The RequestType
        /// </summary>
        public const string RequestType = "RequestType";

        /// <summary>
        /// The RequestId
        /// </summary>
        public const string RequestId = "RequestId";

        /// <summary>
        /// The ErrorMessage
        /// </summary>
        public const string ErrorMessage = "ErrorMessage";

        /// <summary>
        /// The Result
        /// </summary>
        public const string Result = "Result";

        /// <summary>
        /// The ActionType
        /// </summary>
        public const string ActionType = "ActionType";

        /// <summary>
        /// The state path
        /// </summary>
        public const string StatePath = "StatePath";

        /// <summary>
        /// The state path delimiter ("."), i.e., the dot character.
        /// </summary>
        public const string StatePathDelimiter = ".";

        /// <summary>
        /// The configuration tool
        /// </summary>
        public const string ConfigurationTool = "ConfigurationTool";

        /// <summary>
        /// The name of a profile
        /// </summary>
        public const string ProfileName = "ProfileName";

        /// <summary>
        /// The old name of a profile
        /// </summary>
        public const string OldProfileName = "OldProfileName";

        /// <summary>
        /// The number of calibration points
        /// </summary>
        public const string NumOfCalibrationPoints = "NumOfCalibrationPoints";
    }
}
