/*
 * Creates instances of the notification-area icon handler.
 */
using Tobii.EyeX.Interaction.Modules.NotificationArea.ExperienceNotifyIcon;

namespace Tobii.EyeX.Interaction.Modules.NotificationArea
{
    public interface INotificationIconHandlerFactory
    {
        IExperienceNotifyIconHandler Create();
    }
}
