using System;
using System.Drawing;
using System.Reactive;

namespace Tobii.EyeX.Interaction.Modules.NotificationArea.ExperienceNotifyIcon
{
    /// <summary>
    ///     Interface for controlling an IE Notify Icon.
    /// </summary>
    public interface IExperienceNotifyIcon
    {
        /// <summary>
        ///     Occurs when a user clicks the icon with the left mouse button.
        /// </summary>
        event EventHandler MouseLeftClicked;

        /// <summary>
        ///     Raised when the context menu item was clicked to open the main app.
        /// </summary>
        /// <see cref="ContextMenuOpenAppText" />
        event EventHandler ContextMenuOpenApp;

        /// <summary>
        ///     Raised when the context menu item was clicked to quit the main app.
        /// </summary>
        event EventHandler ContextMenuQuit;

        /// <summary>
        ///     <para />
        ///     Event fired when the app is to be minimized to the notification area via a UI interaction.
        /// </summary>
        event EventHandler ContextMenuClose;

        /// <summary>
        ///     Gets or sets the message on the option to restore the window in the context menu.
        /// </summary>
        string ContextMenuOpenAppText { get; set; }

        /// <summary>
        ///     Gets or sets the ToolTip text for the <see cref="IExperienceNotifyIcon" />.
        /// </summary>
        /// <returns>
        ///     The ToolTip text for the <see cref="IExperienceNotifyIcon" />. The maximum allowable length is 63 characters.
        /// </returns>
        /// <exception cref="T:System.ArgumentException">
        ///     The ToolTip text is greater than 63 characters.
        /// </exception>
        string Text { get; set; }

        /// <summary>
        ///     Gets or sets the current <see cref="Icon" /> for the <see cref="IExperienceNotifyIcon" />.
        /// </summary>
        /// <returns>
        ///     An <see cref="Icon" /> representing the current icon. The default is null.
        /// </returns>
        Icon Icon { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether to display the icon in the notification area of the
        ///     taskbar.
        /// </summary>
        /// <returns>
        ///     true to show the icon in the notification area; otherwise, false.
        /// </returns>
        bool Visible { get; set; }
    }
}
