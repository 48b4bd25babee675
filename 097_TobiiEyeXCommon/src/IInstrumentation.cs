namespace Tobii.EyeX.Common
{
    /// <summary>
    ///     A service interface that specifies what is required for the service to be able to handle instumentation.
    /// </summary>
    public interface IInstrumentation
    {
        /// <summary>
        ///     Decrement the specified <see cref="CounterEnum" /> by 1.
        /// </summary>
        /// <param name="counter">The counter to be decremented by 1.</param>
        void Decrement(CounterEnum counter);

        /// <summary>
        ///     Increment the specified <see cref="CounterEnum" /> by a specific number.
        /// </summary>
        /// <param name="counter">The counter to be incremented.</param>
        /// <param name="n">The number to increment with (default is 1).</param>
        void Increment(CounterEnum counter, int n = 1);

        /// <summary>
        ///     Directly set a specific raw value on the counter.
        /// </summary>
        /// <param name="counter">Theccounter to be set to the raw value.</param>
        /// <param name="n">The new value to be set.</param>
        void RawValue(CounterEnum counter, int n);
    }

    /// <summary>
    ///     Describes the Performance Monitor counters and their constant values
    ///     that are used for instrumenting EyeX.
    /// </summary>
    public enum CounterEnum
    {
        /// <summary>
        ///     Noof connected clients.
        /// </summary>
        Clients , 

        /// <summary>
        ///     Noof connected agents.
        /// </summary>
        Agents , 

        /// <summary>
        ///     Noof snapshots in the engine <see cref="WorldModel.SnapshotStack" />.
        /// </summary>
        Snapshot , 

        /// <summary>
        ///     Noof node instances in the engine <see cref="WorldModel.TreeSet" />.
        /// </summary>
        Interactors , 

        /// <summary>
        ///     Noof serialization operations.
        /// </summary>
        Serialization , 

        /// <summary>
        ///     Noof deserialization operations.
        /// </summary>
        Deserialization , 

        /// <summary>
        ///     Noof peform populate cache operations.
        /// </summary>
        PopulateCache , 

        /// <summary>
        ///     Noof node position requests that reach the engine <see cref="WorldModel" /> <b>without</b> triggering a
        ///     population of the cache.
        /// </summary>
        WorldModelHit , 

        /// <summary>
        ///     Noof node position requests sent to the engine <see cref="WorldModel" /> from a client (For instance:
        ///     <see cref="NodeRectChangedEventArgs" />).
        /// </summary>
        WorldModelClientRequest , 

        /// <summary>
        ///     Noof event sent/receive.
        /// </summary>
        ClientEvent , 

        /// <summary>
        ///     Noof snapshots discarded before having been snapshotted
        ///     and published as a new pooled snapshot instance.
        /// </summary>
        SnapshotDiscarded , 

        /// <summary>
        ///     Noof node state gets send to agent.
        /// </summary>
        StateGet, 

        /// <summary>
        ///     Noof node state set send to agent.
        /// </summary>
        StateSet, 

        /// <summary>
        ///     Noof node activation send to agent.
        /// </summary>
        NodeActivation,

        // Counters the engine's world manager (041), gaze-processing nodes (036), brokering (121) and
        // program (068) count.
        HandleQueryInteractorSnapshotSentCounter,
        HandleQueryForwadedCounter,
        HandleSnapshotDroppedNoOverlapCounter,
        DataReceived,
        ET2STATUS,
        EnterLeaveNodeInputDataCount,
        GazeAwareNode,
        InteractionModeAggregatorInput,
        InteractorSnapshotsReceived,
        InteractorsInInteractorSetItemUpdated,
        InternalEventReceived,
        JsonMessagesDeserialized,
        JsonMessagesSerialized,
        MessageDeserializers,
        MessageSerializers,
        MessagesMarshaled,
        MessagesReceivedInput,
        MessagesUnmarshaled,
        NodeWantsDataProcessed,
        TimestampedEyeInfoDataReceived
    }
}
