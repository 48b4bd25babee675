/*
 * Internal wrapper around a Windows Forms style tray icon, with mouse events, a context menu,
 * visibility, icon and text. Its context menu is built from labels and handlers, and the quit and
 * close options are each paired with a flag.
 */
using System;
using System.Windows.Forms;
using Tobii.EyeX.Interaction.Modules.NotificationArea.IconImage;

namespace Tobii.EyeX.Interaction.Modules.NotificationArea.ExperienceNotifyIcon
{
    internal interface INotifyIcon : IDisposable
    {
        void Create();
        event MouseEventHandler MouseClick;
        event MouseEventHandler MouseDown;
        void GenerateAndSetContextMenu(string menuOpenText, EventHandler openMenuEventHandler, string enableDisableText, EventHandler enableDisableEventHandler, Tuple<bool, EventHandler> includeQuitOption, Tuple<bool, EventHandler> includeCloseOption);
        ContextMenuStrip ContextMenuStrip { get; set; }
        bool Visible { get; set; }
        IIcon Icon { get; set; }
        string Text { get; set; }
    }
}
