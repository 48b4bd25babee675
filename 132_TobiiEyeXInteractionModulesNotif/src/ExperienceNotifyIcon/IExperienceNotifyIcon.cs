/*
 * Contract for a notification-area icon: events for a left click and for the open-app and quit
 * menu items, plus settable menu text, tooltip text, image, visibility and quit option.
 */
#region

using System;
using System.Drawing;

#endregion

namespace Tobii.EyeX.Interaction.Modules.NotificationArea.ExperienceNotifyIcon
{
    public interface IExperienceNotifyIcon
    {
        event EventHandler MouseLeftClicked;
        event EventHandler ContextMenuOpenApp;
        event EventHandler ContextMenuQuit;
        string ContextMenuOpenAppText { get; set; }
        string Text { get; set; }
        Icon Icon { get; set; }
        bool Visible { get; set; }
        bool HasQuitOption { get; set; }
    }
}
