using System;

namespace Tobii.Interaction.Framework
{
    /// <summary>
    /// Defines literal names shared by the server and its clients.
    /// </summary>
    [CLSCompliant(true)]
    public class SharedLiterals
    {
        /// <summary>
        /// The state path
        /// </summary>
        public const string StatePath = "StatePath";

        /// <summary>
        /// The window ids
        /// </summary>
        public const string WindowIds = "WindowIds";

        /// <summary>
        /// The interactors
        /// </summary>
        public const string Interactors = "Interactors";

        /// <summary>
        /// The metadata
        /// </summary>
        public const string Metadata = "Metadata";

        /// <summary>
        /// The serial number
        /// </summary>
        public const string SerialNumber = "SerialNumber";

        /// <summary>
        /// The message type
        /// </summary>
        public const string MessageType = "MessageType";

        /// <summary>
        /// The window identifier
        /// </summary>
        public const string WindowId = "WindowId";

        /// <summary>
        /// The command type
        /// </summary>
        public const string CommandType = "CommandType";

        /// <summary>
        /// The is visible
        /// </summary>
        public const string IsVisible = "IsVisible";

        /// <summary>
        /// The notification type
        /// </summary>
        public const string NotificationType = "NotificationType";

        /// <summary>
        /// The behaviour type
        /// </summary>
        public const string BehaviorType = "BehaviorType";

        /// <summary>
        /// The behaviours
        /// </summary>
        public const string Behaviors = "Behaviors";

        /// <summary>
        /// The parent identifier
        /// </summary>
        public const string ParentId = "ParentId";

        /// <summary>
        /// The interactor identifier
        /// </summary>
        public const string InteractorId = "InteractorId";

        /// <summary>
        /// The is enabled
        /// </summary>
        public const string IsEnabled = "IsEnabled";

        /// <summary>
        /// The is deleted
        /// </summary>
        public const string IsDeleted = "IsDeleted";
    }
}
