using System;

namespace Tobii.Interaction.Framework
{
    #region Value types

    /// <summary>
    /// Bit 1 is skipped: PanningMode is 1 &lt;&lt; 2 = 4, so the combined modes equal 5, not 3.
    /// </summary>
    [CLSCompliant(true)]
    [Flags]
    public enum InteractionModes
    {
        None = 0,
        ActivationMode = 1 << 0,
        PanningMode = 1 << 2,

        // The names the engine's mode provider (036) uses.
        Activation = ActivationMode,
        Pan = PanningMode
    }

    [CLSCompliant(true)]
    public enum TrackedEyes
    {
        Both = 1,
        OnlyLeftEye,
        OnlyRightEye
    }

    #endregion

    #region IoModel enums

    /// <summary>
    /// Values after Snapshot follow in order (Interactor = 2 … AsyncData = 12); adding a member in
    /// the middle shifts every later value.
    /// </summary>
    [CLSCompliant(true)]
    public enum InteractionObjectType
    {
        Snapshot = 1,
        Interactor,
        Query,
        Event,
        Behavior,
        Bounds,
        PropertyBag,
        Command,
        StateBag,
        Notification,
        Mask,
        AsyncData,
        /// <summary>
        /// Internal values start at 10000000, leaving room to add public types below it.
        /// </summary>
        Internal_Message = 10000000,
        Internal_MessageHeader,

        // The engine's names (057, 121): a state bag, and an object of no known type.
        State = StateBag,
        Unknown = 0
    }

    [CLSCompliant(true)]
    public enum MessageType
    {
        Query = 1,
        Event,
        /// <summary>
        /// Notification jumps to 10000000, so Request = 10000001 and Response = 10000002, and
        /// Custom is pinned at 10000003.
        /// </summary>
        Notification = 10000000,
        Request,
        Response,
        Custom = 10000003,

        // The names the engine's brokering (121) uses.
        Invalid = 0,
        QueryMessageCreate = Query,
        EventMessage = Event,
        CallbackRequest = Request,
        CallbackResponse = Response
    }

    [CLSCompliant(true)]
    public enum NotificationType
    {
        StateChanged = 1,
        DiagnosticsData,
        // The name the engine's brokering (121) uses.
        Diagnostics = DiagnosticsData
    }

    [CLSCompliant(true)]
    public enum RequestType
    {
        // InteractionLib related requests
        Command = 1,

        Custom = 10000000,
        // The name the engine's brokering (121) uses.
        CommandRequest = Command
    }

    /// <summary>
    /// Unknown is 1 and Ok is 2, so a zero result code is neither; test for Ok explicitly.
    /// </summary>
    [CLSCompliant(true)]
    public enum ResultCode
    {
        Unknown = 1,

        // General
        Ok,
        EyeXNotInitialized,
        EyeXAlreadyInitialized,
        EyeXStillInUse,
        InvalidArgument,
        InvalidHandle,
        NotFound,
        InvalidBufferSize,

        // Interaction library
        DuplicateProperty,
        DuplicateBounds,
        DuplicateBehavior,
        DuplicateInteractor,
        DuplicateStateObserver,
        DuplicateMask,
        InvalidPropertyType,
        InvalidPropertyName,
        PropertyNotRemovable,
        NotConnected,
        InvalidObjectCast,
        InvalidThread,
        InvalidBoundsType,
        InvalidBehaviorType,
        ObjectLeakage,
        ObjectTrackingNotEnabled,
        InvalidSnapshot,
        InvalidCommand,
        Cancelled,
        InvalidSchedulingMode,
        MaskTooLarge,
        InvalidEyeTrackerState,
        ProfileNameAlreadyExists,
        NullInteractionObject,
        ReadOnlyInteractionObject,

        // Engine replies to its clients (brokering, 121).
        RequestTypeNotSupported,
        NotAvailable,
        BadInputValue,
        MissingSignedPermission,
        InternalServerError,

        // Extensions codes
        FaceIdEnrollmentInvalidFace = 10000000,
        // Engine replies to profile and face id commands (036).
        InvalidProfileName,
        Failed,
        NoCamera,
        CameraProblem,

        // The name the interaction library and the apps (028, 042, 094) use for Ok.
        Success = Ok,
        // The names the engine's brokering (121) uses.
        OK = Ok,
        SnapshotCommitted = Ok,
        SnapshotInvalid = InvalidSnapshot,
        InvalidParameter = InvalidArgument,
        UnknownError = Unknown,
        // The names the engine's command handlers (036) use.
        CommandArgumentError = InvalidArgument,
        InternalError = InternalServerError,
        ConnectionUnavailable = InvalidEyeTrackerState,
        ProfileAlreadyExists = ProfileNameAlreadyExists
    }

    #endregion

    #region Query-related enums

    [CLSCompliant(true)]
    public enum ActionType
    {
        Activate = 1,
        ActivationModeOn,
        ActivationModeOff,
        PanningBegin,
        PanningEnd,
        PanningStep,
        ZoomIn,
        ZoomOut,
        PanningToggleHandsFree,

        // The engine's keyboard actions (036), which no client sends.
        PanLockIn,
        PanStep,
        StartPanUsingKey,
        StopPanUsingKey,
        Click,
        ActivateRepeat,

        // The names the engine's input node (036) uses.
        ActivateBegin = ActivationModeOn,
        ActivateEnd = ActivationModeOff,
        PanBegin = PanningBegin,
        PanEnd = PanningEnd,
        JumpPan = PanningStep,
        AutopanToggle = PanningToggleHandsFree
    }

    [CLSCompliant(true)]
    public enum FailedActionType
    {
        ActivationNoHit = 1,
        PanNoHit,
        ZoomNoHit,
        ActivationDuringNoTracking,
        PanDuringNoTracking,
        ZoomDuringNoTracking,
        ActivationSmallItems,

        // The engine's (036) reasons for an action that hit nothing.
        UserDidNotLookAtInteractor,
        NoUserPresent,
        NotClosestCandidate = ActivationSmallItems
    }

    [CLSCompliant(true)]
    public enum UserPresence
    {
        Present = 1,
        NotPresent,
        Unknown
    }

    [CLSCompliant(true)]
    public enum Availability
    {
        Available = 1,
        NotAvailable,
        Unknown,

        // The names the engine's capabilities (036) use.
        Confirmed = Available,
        Denied = NotAvailable
    }

    [CLSCompliant(true)]
    public enum GazeTracking
    {
        GazeTracked = 1,
        GazeNotTracked
    }

    [CLSCompliant(true)]
    public enum EyeTrackingDeviceStatus
    {
        Initializing = 1,
        NotAvailable,
        InvalidConfiguration,
        DeviceNotConnected,
        Tracking,
        TrackingPaused,
        Configuring,
        UnknownError,
        ConnectionError,
        TrackingUnavailable
    }

    #endregion

    #region Behavior-related enums

    [CLSCompliant(true)]
    public enum BehaviorType
    {
        GazePointData = 1,
        EyePositionData,
        GazeAware,
        Activatable,
        Pannable,
        FixationData,
        VirtualWindow,
        HeadPoseData,

        /// <summary>
        /// Internal behaviors are pinned explicitly from 10000000 up.
        /// </summary>
        Internal_RawGazeData = 10000000,
        Internal_Zoomable = 10000001,
        Internal_GazeDataDiagnostics = 10000002,
        Internal_LowFreqHeadPositionData = 10000003,
        Internal_LowFreqHeadRotationData = 10000004,
        Internal_MultipleFacesData = 10000005,
        Internal_LowFreqHeadPoseData = 10000006,

        // The names the interaction library (042) and the engine (036, 057, 113) use.
        GazePoint = GazePointData,
        Pan = Pannable,
        EyePosition = EyePositionData,
        HeadPose = HeadPoseData,
        LowFreqHeadPosition = Internal_LowFreqHeadPositionData,
        LowFreqHeadRotation = Internal_LowFreqHeadRotationData,
        MultipleFaces = Internal_MultipleFacesData,
        TobiiLowFreqHeadPose = Internal_LowFreqHeadPoseData,
        // The name the engine's brokering (121) gives the behavior of the virtual-window interactors it deletes.
        ActivatableOnlyWhenEngaged = Activatable,
        // The names the engine's interaction objects (060) use.
        Activation = Activatable,
        Fixation = FixationData,
        RawGaze = Internal_RawGazeData,
        RawGazeData = Internal_RawGazeData,
        ZoomableIntercation = Internal_Zoomable,
        GazeDataDiagnostics = Internal_GazeDataDiagnostics,
        LowFreqHeadPositionData = Internal_LowFreqHeadPositionData,
        LowFreqHeadRotationData = Internal_LowFreqHeadRotationData,
        MultipleFacesData = Internal_MultipleFacesData,
        // The names the engine (036) uses: small-item detection is read from the activatable
        // behavior, hands-free panning from the pannable one, whose events carry it back.
        RegionOfInterest = Activatable,
        HandsFreePan = Pannable,
        TrackingHandsFree = Pannable,
        RawGazeDataEvent = Internal_RawGazeData
    }

    #endregion

    #region Event-related enums

    [CLSCompliant(true)]
    public enum GazePointDataMode
    {
        Unfiltered = 1,
        LightlyFiltered,
        // The name of the default mode in the interaction library (042).
        ScreenGaze = LightlyFiltered
    }

    [CLSCompliant(true)]
    public enum FixationDataMode
    {
        Sensitive = 1,
        Slow
    }

    [CLSCompliant(true)]
    public enum FixationDataEventType
    {
        Begin = 1,
        End,
        Data
    }

    [CLSCompliant(true)]
    public enum GazeAwareMode
    {
        Normal = 1,
        Delayed,
        // The names the interaction library (042) uses.
        Immediate = Normal,
        Enabled = Delayed,
        FastEnterDelayedExit = Delayed
    }

    [CLSCompliant(true)]
    public enum HandsFreePanningMode
    {
        /// <summary>
        /// The only event enum here whose values start at 0, so a zeroed value means Default.
        /// </summary>
        Default = 0,
        AlwaysEnabled = 1,
        AlwaysDisabled = 2
    }

    [CLSCompliant(true)]
    public enum ActivatableEventType
    {
        Activated = 1,
        ActivationFocusChanged
    }

    [CLSCompliant(true)]
    public enum PannableEventType
    {
        Pan = 1,
        Step,
        HandsFree,

        // The names the engine's pan payloads (060) use.
        PanVelocity = Pan,
        PanStep = Step,
        // The name the engine's pan director (036) uses for a hands-free toggle.
        Enter = HandsFree
    }

    /// <summary>
    /// Flags: All = 15 = Left | Right | Up | Down (1 + 2 + 4 + 8).
    /// </summary>
    [CLSCompliant(true)]
    [Flags]
    public enum PanDirection
    {
        None = 0,
        Left = 1 << 0,
        Right = 1 << 1,
        Up = 1 << 2,
        Down = 1 << 3,
        All = 15,
        // The centre area of a pannable (036).
        Middle = None
    }

    [CLSCompliant(true)]
    public enum PanningProfile
    {
        /// <summary>
        /// None is 1 here, not 0, unlike PanDirection.None.
        /// </summary>
        None = 1,
        Reading,
        Horizontal,
        Vertical,
        VerticalFirstThenHorizontal,
        Radial,
        HorizontalFirstThenVertical,
        // The profiles of the interaction library (042).
        Smooth,
        NoRetrigger,
        // Every profile allowed (the default of a pannable behavior, 060).
        All,
        // The engine's (036) spherical layouts; RadialCentric is its name for Radial.
        Spherical,
        LooseSpherical,
        MonitorOptimized,
        RadialCentric = Radial
    }

    #endregion

    #region Bounds-related enums

    [CLSCompliant(true)]
    public enum BoundsType
    {
        None = 1,
        Rectangular,

        // The name the engine's interaction objects (057, 060, 090) use.
        Rectangle = Rectangular,
        // The bounds of the global (device-wide) interactors of the interaction library (042).
        Device = None,
        // The names the engine's nodes (036) use: global interactors, and snapshots laid over the screen.
        Global = None,
        Screen = Rectangular,
        // The name the engine's brokering (121) uses.
        Empty = None
    }

    #endregion

    #region Mask

    [CLSCompliant(true)]
    public enum MaskType
    {
        /// <summary>
        /// Single member; a zeroed MaskType matches no named value.
        /// </summary>
        Default = 1,
        // The name the interaction library (042) uses.
        Floats = Default,
    }

    #endregion

    #region Command-related enums

    [CLSCompliant(true)]
    public enum CommandType
    {
        ExecuteAction = 1,
        SetState,
        GetState,
        RegisterStateObserver,
        UnregisterStateObserver,
        CommitSnapshot,
        EnableBuiltinKeys,
        DisableBuiltinKeys,
        ClientConnection,
        LaunchEyeTrackingControlPanel,
        RegisterQueryHandler,
        UnregisterQueryHandler,
        DiagnosticsRequest,
        LaunchConfigurationTool,
        SetCurrentProfile,
        DeleteProfile,
        ClientProcessIdList,
        CreateProfile,
        RenameProfile,
        SetProfileCalibrationData,
        FaceIdEnrollment,
        ClearFaceIdEnrollment,
        // Engine-internal: whether any client agent needs tracking (sent by the broker, handled by the engine).
        SetClientPresence,
        // Key presses forwarded to the engine (036).
        KeyPressKeyDown,
        KeyPressKeyUp,

        // The names the engine's brokering (121) and the world-model viewer (087) use.
        CreateSnapshot = CommitSnapshot,
        GetProcessIds = ClientProcessIdList,
        StartObserveState = RegisterStateObserver,
        StopObserveState = UnregisterStateObserver,
        AgentRegisterQueryHandler = RegisterQueryHandler,
        AgentUnregisterQueryHandler = UnregisterQueryHandler,
        QueryProcessRegistrationStatus = RegisterQueryHandler,
        QueryProcessRemoveStatus = UnregisterQueryHandler,
        GetInteractionObject = GetState,
        Diagnostics = DiagnosticsRequest,
        ResetIdleTimer = SetClientPresence,
        // The names the engine's command handlers (036) use.
        LaunchEyeTrackingSettings = LaunchEyeTrackingControlPanel,
        LaunchConfigTool = LaunchConfigurationTool,
        AddCalibrationToProfile = SetProfileCalibrationData,
        CreateUserProfile = CreateProfile,
        DeleteUserProfile = DeleteProfile,
        RenameUserProfile = RenameProfile,
        FaceIdAddEnrollment = FaceIdEnrollment,
        FaceIdClearEnrollment = ClearFaceIdEnrollment
    }

    [CLSCompliant(true)]
    public enum ConfigurationTool
    {
        EyeXSettings = 1,
        Recalibrate,
        GuestCalibration,
        CreateNewProfile,
        TestEyeTracking,
        Diagnostics,

        // Extension configuration tools
        SetupDisplay = 10000000,
        EyePosition,
        EyeCapture,
        FirmwareUpgrade,
        CheckForUpdates,
        RetailCalibration,
        Resolve,

        // No tool; and the older names the active-tools state provider (013) uses.
        None = 0,
        CalibrationAndPreferences = CreateNewProfile,
        Calibrate = Recalibrate,
        CalibrateGuest = GuestCalibration,
        TrackingStatus = EyePosition,
        ConfigurationPage = EyeXSettings,
        ResolveProfile = Resolve,
        CalibrateRetail = RetailCalibration,

        // The tools the engine (036) launches and reports as active; the first two are the
        // settings and calibration tools above.
        EyeTrackingSettings = EyeXSettings,
        Calibration = Recalibrate,
        GTCadaptiveSettings = Resolve + 1,
        Home,
        DotWriter,
        Dashboard,
        Legacy,
        NewWorldsLauncher,
        Gwm2WorldsLauncher,
        GazeSampleApp,
        PlatformEyeAwareness,
        GameAwareness,
        LightingController,
        DeviceStatus,
        EyeTracking,
        EyeTrackingOverlay,
        Gaze,
        Snap,
        UserPresence,

        // The status-message tool the interaction core (028) launches without waiting for it.
        StatusMessages
    }

    [CLSCompliant(true)]
    public enum EyeTrackingConfigurationStatus
    {
        Valid = 1,
        InvalidMonitorConfiguration,
        InvalidCalibration,
        UnknownError,
        TrackedMonitorNotAvailableForBuiltInTracker
    }

    [CLSCompliant(true)]
    public enum ClientMode
    {
        /// <summary>
        /// Diagnostics is implicitly 2.
        /// </summary>
        Agent = 1, Diagnostics
    }

    #endregion
}
