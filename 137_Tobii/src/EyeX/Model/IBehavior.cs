/*
 * The interface covers one behavior through its BehaviorType and raw data. Each behavior kind gets
 * Set/TryGet pairs for its parameter structs, and TryGet readers return its event payloads.
 */
namespace Tobii.EyeX.Model
{
    /// <summary>
    /// Provides access to the internal properties of a behavior and allows for
    /// invocation of the methods available for this type of behavior.
    /// </summary>
    public interface IBehavior
    {
        Framework.BehaviorType BehaviorType { get; }
        InteractionObject Data { get; }

        // Behavior methods.
        void SetActivatableParams(ref Client.ActivatableParams parameters);
        /// <summary>
        /// Set methods take their struct by ref. TryGet methods follow the Try pattern and return
        /// false when nothing was read, so check the result before using the out struct.
        /// </summary>
        bool TryGetActivatableParams(out Client.ActivatableParams parameters);

        /// <summary>
        /// Activatable events are Activated or ActivationFocusChanged; only the focus change has a
        /// payload getter, so read the event type first.
        /// </summary>
        bool TryGetActivatableEventType(out Framework.ActivatableEventType eventType);
        bool TryGetActivationFocusChangedEventParams(out Client.ActivationFocusChangedEventParams parameters);

        void SetGazeAwareParams(ref Client.GazeAwareParams parameters);
        bool TryGetGazeAwareParams(out Client.GazeAwareParams parameters);

        bool TryGetGazeAwareEventParams(out Client.GazeAwareEventParams parameters);

        void SetFixationDataParams(ref Client.FixationDataParams parameters);
        bool TryGetFixationParams(out Client.FixationDataParams parameters);

        bool TryGetFixationDataEventParams(out Client.FixationDataEventParams parameters);

        void SetGazePointDataParams(ref Client.GazePointDataParams parameters);
        bool TryGetGazePointParams(out Client.GazePointDataParams parameters);

        bool TryGetGazePointDataEventParams(out Client.GazePointDataEventParams parameters);

        bool TryGetEyePositionDataEventParams(out Client.EyePositionDataEventParams parameters);

        void SetPannableParams(ref Client.PannableParams parameters);
        bool TryGetPannableParams(out Client.PannableParams parameters);

        /// <summary>
        /// The PannableEventType values Pan, Step and HandsFree match the three payload getters
        /// that follow, one to one.
        /// </summary>
        bool TryGetPannableEventType(out Framework.PannableEventType eventType);
        bool TryGetPannablePanEventParams(out Client.PannablePanEventParams parameters);
        bool TryGetPannableStepEventParams(out Client.PannableStepEventParams parameters);
        bool TryGetPannableHandsFreeEventParams(out Client.PannableHandsFreeEventParams parameters);

        /// <summary>
        /// The event timestamp has its own getter for all behaviors. The FixationData,
        /// GazePointData and EyePositionData payloads also carry their own Timestamp field.
        /// </summary>
        bool TryGetBehaviorEventTimestamp(out double timestamp);

        void SetVirtualWindowBehaviorParams(ref Client.VirtualWindowParams parameters);
        bool TryGetVirtualWindowBehaviorParams(out Client.VirtualWindowParams parameters);
    }
}
