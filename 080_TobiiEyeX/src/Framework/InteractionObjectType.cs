namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// The type of the interactor.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum InteractionObjectType
    {
        /// <summary>
        /// An interactor snapshot.
        /// </summary>
        Snapshot = 1,

        /// <summary>
        /// An interactor.
        /// </summary>
        Interactor,

        /// <summary>
        /// A query.
        /// </summary>
        Query,

        /// <summary>
        /// An event.
        /// </summary>
        Event,

        /// <summary>
        /// A behavior.
        /// </summary>
        Behavior,

        /// <summary>
        /// A bounds.
        /// </summary>
        Bounds,

        /// <summary>
        /// A property bag.
        /// </summary>
        PropertyBag,

        /// <summary>
        /// A command.
        /// </summary>
        Command,

        /// <summary>
        /// A state bag.
        /// </summary>
        StateBag,

        /// <summary>
        /// A notification.
        /// </summary>
        Notification,

        /// <summary>
        /// A mask.
        /// </summary>
        Mask,

        /// <summary>
        /// An asynchronous data object.
        /// </summary>
        AsyncData,

        /// <summary>
        /// An internal message.
        /// </summary>
        Internal_Message = 0x00989680,

        /// <summary>
        /// An internal message header.
        /// </summary>
        Internal_MessageHeader
    };
}
