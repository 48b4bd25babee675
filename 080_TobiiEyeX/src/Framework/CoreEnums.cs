using System;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Codes returned from the <see cref="EyeXHost"/> methods.
    /// </summary>
    [CLSCompliant(true)]
    public enum ResultCode
    {
        /// <summary>
        /// Indicates that the error/success code is not supported by the current version of the client.
        /// </summary>
        Unknown = 1,

        /// <summary>
        /// Used to indicate successful processing.
        /// </summary>
        Ok = 2,

        /// <summary>
        /// Indicates that the host could not find the EyeX Engine.
        /// </summary>
        EyeXNotInitialized = 3,

        /// <summary>
        /// Indicates that the <see cref="EyeXHost.EyeXEngineStatus"/> is already <see cref="EyeXEngineStatus.Initialized"/>.
        /// </summary>
        EyeXAlreadyInitialized = 4,

        /// <summary>
        /// Indicates that the function could not complete because it depends on another entity that is still alive.
        /// </summary>
        /// <seealso cref="EyeXHost.Dispose()"/>
        EyeXStillInUse = 5,

        /// <summary>
        /// Could not process request because the supplied argument is invalid.
        /// </summary>
        InvalidArgument = 6,

        /// <summary>
        /// Could not process request because the supplied handle is invalid.
        /// </summary>
        InvalidHandle = 7,

        /// <summary>
        /// Indicates attempt to perform an operation on an object that is unknown (i.e. the object is not found in the collection where you are trying to find it).
        /// </summary>
        NotFound = 8,

        /// <summary>
        /// Indicates that the property could not be modified as a result of changing the entire property buffer size.
        /// </summary>
        InvalidBufferSize = 9,

        /// <summary>
        /// Indicates attempt to add a property that has already been added to an <see cref="InteractionObject" />.
        /// </summary>
        DuplicateProperty = 10,

        /// <summary>
        /// Indicates attempt to add a bounds object that has already been added to an <see cref="InteractionObject" />.
        /// </summary>
        DuplicateBounds = 11,

        /// <summary>
        /// Indicates attempt to add a <see cref="IInteractionDispatcherBehavior" /> object that has already been added to an <see cref="InteractionObject" />.
        /// </summary>
        DuplicateBehavior = 12,

        /// <summary>
        /// Indicates attempt to add an <see cref="InteractionObject" /> that has already been added to an <see cref="EyeXHost" />.
        /// </summary>
        DuplicateInteractor = 13,

        /// <summary>
        /// Indicates attempt to add a state observer object that has already been added to an <see cref="InteractionObject" />.
        /// </summary>
        DuplicateStateObserver = 14,

        /// <summary>
        /// Indicates attempt to add a mask that has already been added to an <see cref="InteractionObject" />.
        /// </summary>
        DuplicateMask = 15,

        /// <summary>
        /// Indicates attempt to add a property with a type which cannot be handled.
        /// </summary>
        InvalidPropertyType = 16,

        /// <summary>
        /// Indicates attempt to add a property with a name which can not be handled.
        /// </summary>
        InvalidPropertyName = 17,

        /// <summary>
        /// Indicates attempt to remove an always present state from an <see cref="InteractionObject" />.
        /// </summary>
        PropertyNotRemovable = 18,

        /// <summary>
        /// Could not process request because host is not currently connected to the EyeX Engine.
        /// </summary>
        NotConnected = 19,

        /// <summary>
        /// Indicates that cast failed since the source object was not of type specified.
        /// </summary>
        InvalidObjectCast = 20,

        /// <summary>
        /// Indicates attempt to call a function with a thread scheduling policy that does not allow calling from the current thread.
        /// </summary>
        InvalidThread = 21,

        /// <summary>
        /// An added <see cref="Bounds"/> object did not match the <see cref="BoundsType"/>.
        /// </summary>
        InvalidBoundsType = 22,

        /// <summary>
        /// An added <see cref="IInteractionDispatcherBehavior"/> object did not match the <see cref="BehaviorType"/>.
        /// </summary>
        InvalidBehaviorType = 23,

        /// <summary>
        /// Indicates attempt to release an object while the object reference counter has not reached zero.
        /// </summary>
        ObjectLeakage = 24,

        /// <summary>
        /// Indicates attempt to access an <see cref="InteractionObject"/>'s snapshot state without the <see cref="InteractionObject"/> having mask tracking enabled.
        /// </summary>
        ObjectTrackingNotEnabled = 25,

        /// <summary>
        /// Indicates attempt to call the "TX_ExecuteSnapshotCommand" function with an invalid snapshot as argument.
        /// </summary>
        InvalidSnapshot = 26,

        /// <summary>
        /// Indicates attempt to call the "TX_ExecuteSnapshotCommand" with an unknown command as argument.
        /// </summary>
        InvalidCommand = 27,

        /// <summary>
        /// Indicates attempt to call the "TX_ExecuteSnapshotCommand" with a command that can no longer be executed due to the circumstances.
        /// </summary>
        Cancelled = 28,

        /// <summary>
        /// Indicates the latest snapshot command operation was performed to a snapshot which did not have the correct snapshot scheduling mode.
        /// </summary>
        InvalidSchedulingMode = 29,

        /// <summary>
        /// Indicates attempt to add likewise shaped masks for different bounds types
        /// </summary>
        MaskTooLarge = 30,

        /// <summary>
        /// Indicates transition to an eye tracker specific state not possible because the current eye tracker state
        /// does not support it.
        /// </summary>
        InvalidEyeTrackerState = 31
    }

    /// <summary>
    /// Represents which eyes are tracked.
    /// </summary>
    /// <seealso cref="TobiiEyeXHost.IsEyeTrackerCalibrated(Tobii.EyeX.Framework.TrackedEyes,bool)"/>
    /// <seealso cref="TobiiEyeXHost.CalibrationMessages"/>
    /// <seealso cref="Tobii.EyeX.Framework.TobiiEyeXHost.ApplyEyeTrackingDataCalibration(Tobii.EyeX.Framework.TrackedEyes,System.Single,System.Single,bool)"/>
    [CLSCompliant(true)]
    public enum TrackedEyes
    {
        /// <summary>
        /// Both eyes are tracked.
        /// </summary>
        Both = 1,

        /// <summary>
        /// Only the left eye is tracked.
        /// </summary>
        OnlyLeftEye = 2,

        /// <summary>
        /// Only the right eye is tracked.
        /// </summary>
        OnlyRightEye = 3
    }

    /// <summary>
    /// Represents user presence.
    /// </summary>
    /// <seealso cref="TobiiEyeXHost.CheckUserPresence(Tobii.EyeX.Framework.UserPresence)"/>
    /// <seealso cref="TobiiEyeXHost.UserPresenceChanged"/>
    [CLSCompliant(true)]
    public enum UserPresence
    {
        /// <summary>
        /// The user is present as configured in the EyeX Control Panel.
        /// </summary>
        Present = 1,
        
        /// <summary>
        /// The user is not present as configured in the EyeX Control Panel.
        /// </summary>
        NotPresent = 2,
        
        /// <summary>
        /// The user's presence is unknown.
        /// </summary>
        Unknown = 3,
    }
}
