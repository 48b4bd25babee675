/*
 * Enumerations for actions, behaviors, commands, states, results and client settings, each marked
 * CLS-compliant so any CLS-compliant language can use them. Non-flag enums number from 1, so
 * default(T), which is 0, names no member; HandsFreePanningMode and InteractionModes are the
 * exceptions with a member at 0. Several enums add a second range starting at 10000000 next to
 * their 1-based values. PanDirection, EyeXComponentOverrideFlags, LogTarget and PropertyFlags use
 * 0 for None and one bit per member, so members combine with |.
 */
using System;

namespace Tobii.EyeX.Framework
{
    [CLSCompliant(true)]
    public enum ActionType
    {
        /// <summary>
        /// IContext.CreateActionCommand takes one of these values; they run without gaps from 1 to
        /// 9.
        /// </summary>
        Activate = 1,
        ActivationModeOn = 2,
        ActivationModeOff = 3,
        PanningBegin = 4,
        PanningEnd = 5,
        PanningStep = 6,
        ZoomIn = 7,
        ZoomOut = 8,
        PanningToggleHandsFree = 9,
    }

    [CLSCompliant(true)]
    public enum ActivatableEventType
    {
        Activated = 1,
        ActivationFocusChanged = 2,
    }

    [CLSCompliant(true)]
    public enum Availability
    {
        Available = 1,
        NotAvailable = 2,
        Unknown = 3,
    }

    [CLSCompliant(true)]
    public enum BehaviorType
    {
        GazePointData = 1,
        EyePositionData = 2,
        GazeAware = 3,
        Activatable = 4,
        Pannable = 5,
        FixationData = 6,
        VirtualWindow = 7,
        /// <summary>
        /// Public behaviors are 1 through 7; these three entries form the second range, two of them
        /// prefixed Internal_.
        /// </summary>
        Internal_RawGazeData = 10000000,
        Internal_Zoomable = 10000001,
        GazeDataDiagnostics = 10000002,
    }

    [CLSCompliant(true)]
    public enum BoundsType
    {
        None = 1,
        Rectangular = 2,
    }

    [CLSCompliant(true)]
    public enum ClientMode
    {
        Agent = 1,
        Diagnostics = 2,
    }

    [CLSCompliant(true)]
    public enum CommandType
    {
        /// <summary>
        /// Values run without gaps from 1 to 20; IContext.CreateCommand takes one of them.
        /// </summary>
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
        ClientProcessIdList = 17,
        CreateProfile = 18,
        RenameProfile = 19,
        SetProfileCalibrationData = 20,
    }

    [CLSCompliant(true)]
    public enum ConfigurationTool
    {
        EyeXSettings = 1,
        Recalibrate = 2,
        GuestCalibration = 3,
        CreateNewProfile = 4,
        TestEyeTracking = 5,
        Diagnostics = 6,
        /// <summary>
        /// Tools 1 to 6 are in the ordinary range; the remaining tools start at 10000000.
        /// </summary>
        SetupDisplay = 10000000,
        EyePosition = 10000001,
        EyeCapture = 10000002,
        FirmwareUpgrade = 10000003,
        CheckForUpdates = 10000004,
        RetailCalibration = 10000005,
        Resolve = 10000006,
    }

    [CLSCompliant(true)]
    public enum EyeTrackingConfigurationStatus
    {
        Valid = 1,
        InvalidMonitorConfiguration = 2,
        InvalidCalibration = 3,
        UnknownError = 4,
        TrackedMonitorNotAvailableForBuiltInTracker = 5,
    }

    [CLSCompliant(true)]
    public enum EyeTrackingDeviceStatus
    {
        Initializing = 1,
        NotAvailable = 2,
        InvalidConfiguration = 3,
        DeviceNotConnected = 4,
        Tracking = 5,
        TrackingPaused = 6,
        Configuring = 7,
        UnknownError = 8,
        ConnectionError = 9,
        TrackingUnavailable = 10,
    }

    [CLSCompliant(true)]
    public enum FailedActionType
    {
        /// <summary>
        /// Each failure pairs an action kind (activation, pan or zoom) with no hit or no tracking,
        /// plus ActivationSmallItems as a seventh case.
        /// </summary>
        ActivationNoHit = 1,
        PanNoHit = 2,
        ZoomNoHit = 3,
        ActivationDuringNoTracking = 4,
        PanDuringNoTracking = 5,
        ZoomDuringNoTracking = 6,
        ActivationSmallItems = 7,
    }

    [CLSCompliant(true)]
    public enum FixationDataEventType
    {
        Begin = 1,
        End = 2,
        Data = 3,
    }

    [CLSCompliant(true)]
    public enum FixationDataMode
    {
        Sensitive = 1,
        Slow = 2,
    }

    [CLSCompliant(true)]
    public enum GazeAwareMode
    {
        Normal = 1,
        Delayed = 2,
    }

    [CLSCompliant(true)]
    public enum GazePointDataMode
    {
        Unfiltered = 1,
        LightlyFiltered = 2,
    }

    [CLSCompliant(true)]
    public enum GazeTracking
    {
        GazeTracked = 1,
        GazeNotTracked = 2,
    }

    [CLSCompliant(true)]
    public enum HandsFreePanningMode
    {
        /// <summary>
        /// Default is 0, so an uninitialized field of this type reads as Default rather than as an
        /// unnamed value.
        /// </summary>
        Default = 0,
        AlwaysEnabled = 1,
        AlwaysDisabled = 2,
    }

    [CLSCompliant(true)]
    public enum InteractionModes
    {
        /// <summary>
        /// None is 0 and the two modes are 1 and 4.
        /// </summary>
        None = 0,
        ActivationMode = 1,
        PanningMode = 4,
    }

    [CLSCompliant(true)]
    public enum InteractionObjectType
    {
        Snapshot = 1,
        Interactor = 2,
        Query = 3,
        Event = 4,
        Behavior = 5,
        Bounds = 6,
        PropertyBag = 7,
        Command = 8,
        StateBag = 9,
        Notification = 10,
        Mask = 11,
        AsyncData = 12,
        /// <summary>
        /// Kinds 1 to 12 are the ordinary object types; Internal_Message and Internal_MessageHeader
        /// start the second range.
        /// </summary>
        Internal_Message = 10000000,
        Internal_MessageHeader = 10000001,
    }

    [CLSCompliant(true)]
    public enum MaskType
    {
        Default = 1,
    }

    [CLSCompliant(true)]
    public enum MessageType
    {
        /// <summary>
        /// Query and Event are 1 and 2, while Notification, Request, Response and Custom sit at
        /// 10000000 and above. IContext.RegisterMessageHandler takes one of these.
        /// </summary>
        Query = 1,
        Event = 2,
        Notification = 10000000,
        Request = 10000001,
        Response = 10000002,
        Custom = 10000003,
    }

    [CLSCompliant(true)]
    public enum NotificationType
    {
        StateChanged = 1,
        DiagnosticsData = 2,
    }

    [CLSCompliant(true)]
    [Flags]
    public enum PanDirection
    {
        /// <summary>
        /// Each direction is one bit, so All = 15 = 1|2|4|8 and Left|Down = 9. Test a single
        /// direction with (value &amp; PanDirection.Up) != 0 rather than equality.
        /// </summary>
        None = 0,
        Left = 1,
        Right = 2,
        Up = 4,
        Down = 8,
        All = 15,
    }

    [CLSCompliant(true)]
    public enum PannableEventType
    {
        Pan = 1,
        Step = 2,
        HandsFree = 3,
    }

    [CLSCompliant(true)]
    public enum PanningProfile
    {
        /// <summary>
        /// None is 1 here, not 0, so default(PanningProfile) is not None.
        /// </summary>
        None = 1,
        Reading = 2,
        Horizontal = 3,
        Vertical = 4,
        VerticalFirstThenHorizontal = 5,
        Radial = 6,
        HorizontalFirstThenVertical = 7,
    }

    [CLSCompliant(true)]
    public enum RequestType
    {
        Command = 1,
        Custom = 10000000,
    }

    [CLSCompliant(true)]
    public enum ResultCode
    {
        /// <summary>
        /// Ok is 2, not 0. A default(ResultCode) is 0 and matches no member, so success must be
        /// tested against Ok; Unknown takes the value 1.
        /// </summary>
        Unknown = 1,
        Ok = 2,
        EyeXNotInitialized = 3,
        EyeXAlreadyInitialized = 4,
        EyeXStillInUse = 5,
        InvalidArgument = 6,
        InvalidHandle = 7,
        NotFound = 8,
        InvalidBufferSize = 9,
        DuplicateProperty = 10,
        DuplicateBounds = 11,
        DuplicateBehavior = 12,
        DuplicateInteractor = 13,
        DuplicateStateObserver = 14,
        DuplicateMask = 15,
        InvalidPropertyType = 16,
        InvalidPropertyName = 17,
        PropertyNotRemovable = 18,
        NotConnected = 19,
        InvalidObjectCast = 20,
        InvalidThread = 21,
        InvalidBoundsType = 22,
        InvalidBehaviorType = 23,
        ObjectLeakage = 24,
        ObjectTrackingNotEnabled = 25,
        InvalidSnapshot = 26,
        InvalidCommand = 27,
        Cancelled = 28,
        InvalidSchedulingMode = 29,
        MaskTooLarge = 30,
        InvalidEyeTrackerState = 31,
        ProfileNameAlreadyExists = 32,
    }

    [CLSCompliant(true)]
    public enum TrackedEyes
    {
        Both = 1,
        OnlyLeftEye = 2,
        OnlyRightEye = 3,
    }

    [CLSCompliant(true)]
    public enum UserPresence
    {
        Present = 1,
        NotPresent = 2,
        Unknown = 3,
    }
}

namespace Tobii.EyeX.Client
{
    [CLSCompliant(true)]
    public enum ConnectionState
    {
        /// <summary>
        /// IContext.ConnectionState and the native ConnectionStateChangedCallback both carry this
        /// type.
        /// </summary>
        Connected = 1,
        Disconnected = 2,
        TryingToConnect = 3,
        ServerVersionTooLow = 4,
        ServerVersionTooHigh = 5,
        ShuttingDown = 6,
    }

    [CLSCompliant(true)]
    public enum EyeXAvailability
    {
        NotAvailable = 1,
        NotRunning = 2,
        Running = 3,
    }

    [CLSCompliant(true)]
    [Flags]
    public enum EyeXComponentOverrideFlags
    {
        /// <summary>
        /// One bit per model, so overriding logging and scheduling together is
        /// LoggingModel|SchedulingModel = 9; None is 0.
        /// </summary>
        None = 0,
        LoggingModel = 1,
        MemoryModel = 2,
        TheadingModel = 4,
        SchedulingModel = 8,
    }

    [CLSCompliant(true)]
    public enum LogLevel
    {
        /// <summary>
        /// Numeric order runs from Debug at 1 to Error at 4, so a check like level &gt;=
        /// LogLevel.Warning selects Warning and Error.
        /// </summary>
        Debug = 1,
        Info = 2,
        Warning = 3,
        Error = 4,
    }

    [CLSCompliant(true), Flags]
    public enum LogTarget
    {
        /// <summary>
        /// Bits combine, for example Console|Trace = 3; ILoggingModel.Targets and the LoggingModel
        /// struct's Targets field hold this type.
        /// </summary>
        None = 0,
        Console = 1,
        Trace = 2,
        Custom = 4,
    }

    [CLSCompliant(true)]
    [Flags]
    public enum PropertyFlags
    {
        /// <summary>
        /// NonRemoveable and ManualCloning are separate bits and can be set together as 3.
        /// </summary>
        None = 0,
        NonRemoveable = 1,
        ManualCloning = 2,
    }

    [CLSCompliant(true)]
    public enum PropertyBagType
    {
        Object = 1,
        Array = 2,
    }

    [CLSCompliant(true)]
    public enum PropertyValueType
    {
        /// <summary>
        /// Empty is 1, so 0 is not a member here either.
        /// </summary>
        Empty = 1,
        Object = 2,
        Integer = 3,
        Real = 4,
        String = 5,
        Blob = 6,
    }

    [CLSCompliant(true), Flags]
    public enum SchedulingMode
    {
        /// <summary>
        /// ISchedulingModel.Mode and the SchedulingModel struct's Mode field hold this type.
        /// </summary>
        Direct = 1,
        UserFrame = 2,
        Custom = 3,
    }
}
