/*
 * Contract for the notification-area icon. It raises events for a left click and for each
 * context-menu item, sets the shown state with menu texts, resets, and is disposable.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.NotificationArea.ExperienceNotifyIcon
{
    public interface IExperienceNotifyIconHandler : IDisposable
    {
        event EventHandler MouseLeftClicked;
        event EventHandler ContextMenuOpenApp;
        event EventHandler ContextMenuEnableDisable;
        event EventHandler ContextMenuQuit;
        event EventHandler ContextMenuClose;
        void SetNotificationState(ExperienceNotifyIconState state, string contextMenuOpenAppText, string contextMenuEnableDisableText);
        void Reset();
    }
}
