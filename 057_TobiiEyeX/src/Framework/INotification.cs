using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Provides data encapsulating information about system notification.
    /// </summary>
    public interface INotification
    {
        /// <summary>
        /// Gets the type of the notification.
        /// </summary>
        /// <value>Notification type.</value>
        NotificationType NotificationType { get; }

        /// <summary>
        /// Gets interaction object assosicated with this notification.
        /// </summary>
        /// <value>Associated interaction object</value>
        IInteractionObject Data { get; }
    }
}
