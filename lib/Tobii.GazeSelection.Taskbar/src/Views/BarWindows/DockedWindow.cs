namespace Tobii.GazeSelection.Taskbar.Views.BarWindows
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using Tobii.GazeSelection.Common.Settings;
    using ZalreRia.SharedComponents.Utilities;

    public class VisibilityChangeEventArgs : EventArgs
    {
        public VisibilityChangeEventArgs(bool isVisible)
        {
            IsVisible = isVisible;
        }

        public bool IsVisible { get; private set; }
    }

    /// <summary>
    /// A borderless bar docked on the left or the right edge of the display area, full height,
    /// that never takes the focus.
    /// </summary>
    public class DockedWindow : Window
    {
        private TaskbarDockSide _dockSide;
        private Rect _displayArea;

        public DockedWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            ShowActivated = false;
            Topmost = true;
            IsVisibleChanged += (sender, args) => VisibilityChanged?.Invoke(this, new VisibilityChangeEventArgs(IsVisible));
        }

        public event EventHandler<VisibilityChangeEventArgs> VisibilityChanged;

        /// <summary>
        /// The last hide asked for the tasks to be disabled while hidden.
        /// </summary>
        public bool DisableTasksOnHide { get; private set; }

        public TaskbarDockSide DockSide
        {
            get { return _dockSide; }
            set
            {
                _dockSide = value;
                Dock();
            }
        }

        /// <summary>
        /// The display area in desktop pixels.
        /// </summary>
        public Rect DisplayArea
        {
            get { return _displayArea; }
            set
            {
                _displayArea = value;
                Dock();
            }
        }

        public virtual void ShowDockWindow()
        {
            DisableTasksOnHide = false;
            Show();
            Dock();
        }

        public virtual void HideDockWindow(bool hideAndDisableTasks, bool showOnHoverIfAllowed = true)
        {
            DisableTasksOnHide = hideAndDisableTasks;
            Hide();
        }

        public void SetTopmost()
        {
            Topmost = true;
            this.BringToTop();
        }

        public void DiscardTopmost()
        {
            Topmost = false;
            this.BringBack();
        }

        /// <summary>
        /// Places the bar on its edge; its width stays the one set.
        /// </summary>
        protected void Dock()
        {
            if (_displayArea.IsEmpty || double.IsNaN(Width))
            {
                return;
            }

            var dpi = VisualTreeHelper.GetDpi(this);
            Left = _dockSide == TaskbarDockSide.Left ? _displayArea.Left / dpi.DpiScaleX : _displayArea.Right / dpi.DpiScaleX - Width;
            Top = _displayArea.Top / dpi.DpiScaleY;
            Height = _displayArea.Height / dpi.DpiScaleY;
        }
    }
}
