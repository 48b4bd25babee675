#region

using System;
using System.Drawing;
using System.Windows.Forms;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.UI.Common.Localization;
using Action = System.Action;
using Application = System.Windows.Application;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;

#endregion

namespace Tobii.EyeX.Interaction.Modules.NotificationArea.ExperienceNotifyIcon
{
    /// <summary>
    /// States the tray icon can be put in. Nothing in this file reads them.
    /// </summary>
    public enum ExperienceNotifyIconState
    {
        GetStarted,
        Tracking,
        Error,
        TrackingPaused,
        InvalidConfiguration,
        Initializing,
        Disconnected, 
        Configuring
    }

    /// <summary>
    /// Represents a Notification Area icon to be shown by the Experience during its runtime.
    /// 
    /// Use this class to display an icon in the Notification Area.
    /// You change the state of the icon by changing the properties on the class.
    /// The state is the current image, text on the tooltip and context menu items
    /// 
    /// 
    /// Be sure to call the Dispose method on the class when you are finished using it.
    /// </summary>
    public class ExperienceNotifyIcon : IExperienceNotifyIcon, IDisposable
    {
        /// <summary>
        /// Guards the remembered state and the _notifyIcon reference. A lock is reentrant on the
        /// same thread, so the Visible setter can call the Visible getter while holding it.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Null whenever the icon is hidden. Visible is derived from this reference alone.
        /// </summary>
        private NotifyIcon _notifyIcon;

        /// <summary>
        /// These values are kept while hidden so ShowIcon can reapply them when the icon is shown
        /// again.
        /// </summary>
        private string _contextMenuOpenAppText;
        private string _text;
        private Icon _icon;
        private bool _quitOption;

        public event EventHandler MouseLeftClicked;
        public event EventHandler ContextMenuOpenApp;
        public event EventHandler ContextMenuQuit;

        public ExperienceNotifyIcon()
        {
        }

        /// <summary>
        /// Returns the NotifyIcon representation of this instance, or null
        /// if this instance is not visible. Use this method if you need to 
        /// interact directly with the NotifyIcon.
        /// </summary>
        public NotifyIcon NotifyIcon
        {
            get { return _notifyIcon; }
        }
        /// <summary>
        /// Configures the text shown in the dropdown menu of the Icon
        /// </summary>
        public string ContextMenuOpenAppText
        {
            get
            {
                lock (_lock)
                {
                    return _contextMenuOpenAppText;
                }
            }
            set
            {
                lock (_lock)
                {
                    _contextMenuOpenAppText = value;
                }
                // The open-app item is always at index 0 because GenerateContextMenu adds it
                // first.
                UpdateIfCurrentlyShown(() => _notifyIcon.ContextMenu.MenuItems[0].Text = value);
            }
        }
        

        public string Text
        {
            get
            {
                lock (_lock)
                {
                    return _text;
                }
            }
            set
            {
                lock (_lock)
                {
                    _text = value;
                }
                UpdateIfCurrentlyShown(() => _notifyIcon.Text = value);
            }
        }

        public Icon Icon
        {
            get
            {
                lock (_lock)
                {
                    return _icon;
                }
            }
            set
            {
                lock (_lock)
                {
                    _icon = value;
                }
                UpdateIfCurrentlyShown(() => _notifyIcon.Icon = value);
            }
        }
        /// <summary>
        /// Sets the icon as visible or not visible. The icon remembers its current state (icon, text, etc),
        /// so when you make it visible, it is in the same state as it was when it was last visible.
        /// 
        /// Defaults to be not visible
        /// </summary>
        public bool Visible
        {
            get
            {
                lock (_lock)
                {
                    return _notifyIcon != null;
                }
            }
            set
            {
                lock (_lock)
                {
                    // Setting the same value twice does nothing, so no second tray icon is
                    // created.
                    if (value && !Visible)
                    {
                        ShowIcon();
                    }
                    else if (!value && Visible)
                    {
                        HideIcon();
                    }
                }
            }
        }

        public bool HasQuitOption
        {
            get
            {
                lock (_lock)
                {
                    return _quitOption;
                }
            }
            set
            {
                lock (_lock)
                {
                    _quitOption = value;
                }
                // The whole menu is rebuilt rather than the quit item added or removed. The
                // rebuild reads _contextMenuOpenAppText, so the open item keeps its text.
                UpdateIfCurrentlyShown(() => _notifyIcon.ContextMenu = GenerateContextMenu(value));
                
            }
        }

        /// <summary>
        /// Disposing the NotifyIcon removes it from the tray. Stored state is cleared as well, so
        /// showing the icon again afterwards gives no image or text.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                HideIcon();

                _icon = null;
                _contextMenuOpenAppText = null;
                _text = null;
            }
        }

        /// <summary>
        /// Nothing to do when hidden, because ShowIcon applies the stored values later.
        /// </summary>
        private void UpdateIfCurrentlyShown(Action action)
        {
            if (!Visible)
            {
                return;
            }

            Update(action);
        }

        /// <summary>
        /// Runs the change on the UI thread under the lock, so it sees the fields as one consistent
        /// set.
        /// </summary>
        private void Update(Action action)
        {
            // An icon hidden, or hidden and shown again, before this runs is left alone.
            var notifyIcon = _notifyIcon;
            Execute.BeginOnUIThread(() =>
            {
                lock (_lock)
                {
                    if (notifyIcon != null && _notifyIcon == notifyIcon)
                    {
                        action();
                    }
                }
            });
        }

        private void NotifyIconOnMouseClick(object sender, MouseEventArgs mouseEventArgs)
        {
            // Only the left button raises the event, with this as sender and null args.
            if ((mouseEventArgs.Button & MouseButtons.Left) != 0)
            {
                MouseLeftClicked?.Invoke(this, null);
            }
        }


        private void OnOpenMenuItemClick(object sender, EventArgs args)
        {
            ContextMenuOpenApp?.Invoke(this, null);
        }

        private void OnQuitMenuItemClick(object sender, EventArgs args)
        {
            ContextMenuQuit?.Invoke(this, null);
        }

        private void ShowIcon()
        {
            _notifyIcon = new NotifyIcon();
            
            // _notifyIcon is assigned before this is queued, so Visible already reports true while
            // setup is still pending.
            Update(() =>
                   {
                       // The icon may have been hidden before this runs on the UI thread.
                       if (_notifyIcon == null)
                       {
                           return;
                       }
                       _notifyIcon.MouseClick += NotifyIconOnMouseClick;
                       _notifyIcon.ContextMenu = GenerateContextMenu(_quitOption);
                       _notifyIcon.Icon = _icon;
                       _notifyIcon.Text = _text;
                       // Made visible last, so the icon appears with its menu, image and text
                       // already set.
                       _notifyIcon.Visible = true;
                   });
        }
    

        /// <summary>
        /// Builds a fresh menu: the open item at index 0, and the quit item at index 1 only when
        /// requested.
        /// </summary>
        private ContextMenu GenerateContextMenu(bool includeQuitOption)
        {
            var contextMenu = new ContextMenu();
            var openExperienceMenuItem = new MenuItem()
            {
                Index = 0,
                Text = _contextMenuOpenAppText
            };
            openExperienceMenuItem.Click += OnOpenMenuItemClick;
            contextMenu.MenuItems.Add(openExperienceMenuItem);

            if (!includeQuitOption)
            {
                return contextMenu;
            }

            var quitMenuItem = new MenuItem
            {
                Index = 1,
                Text = LanguageResources.NotificationAreaIcon_ContextMenuItem_Quit
            };

            quitMenuItem.Click += OnQuitMenuItemClick;
            contextMenu.MenuItems.Add(quitMenuItem);
            return contextMenu;
        }

        /// <summary>
        /// Does nothing when already hidden, so Dispose may follow a hide.
        /// </summary>
        private void HideIcon()
        {
            if (_notifyIcon != null)
            {
                _notifyIcon.Dispose();
                _notifyIcon = null;
            }
        }
    }
}
