namespace Tobii.GazeSelection.Common.Win8
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;
    using ZalreRia.SharedComponents.Utilities;

    public class TaskbarVisibilityEventArgs : EventArgs
    {
        public TaskbarVisibilityEventArgs(bool isVisible)
        {
            IsVisible = isVisible;
        }

        public bool IsVisible { get; private set; }
    }

    /// <summary>
    /// Asks for the taskbar to be hidden while it would cover a full-screen immersive (Metro) app,
    /// and shown again afterwards. The program tells it whether the taskbar is visible.
    /// </summary>
    public interface ITaskbarVisibilityMonitor
    {
        event EventHandler<TaskbarVisibilityEventArgs> TaskbarVisibilityChangeRequested;

        bool IsVisible { get; set; }
    }

    public class TaskbarVisibilityMonitor : ITaskbarVisibilityMonitor
    {
        private bool _hiddenForImmersiveApp;

        public TaskbarVisibilityMonitor()
        {
            MetroHelper.Instance.ImmersiveForegroundChanged += OnImmersiveForegroundChanged;
        }

        public event EventHandler<TaskbarVisibilityEventArgs> TaskbarVisibilityChangeRequested;

        public bool IsVisible { get; set; }

        private void OnImmersiveForegroundChanged(object sender, EventArgs e)
        {
            if (MetroHelper.Instance.IsImmersiveAppInForeground && IsVisible)
            {
                _hiddenForImmersiveApp = true;
                TaskbarVisibilityChangeRequested?.Invoke(this, new TaskbarVisibilityEventArgs(false));
            }
            else if (!MetroHelper.Instance.IsImmersiveAppInForeground && _hiddenForImmersiveApp)
            {
                _hiddenForImmersiveApp = false;
                TaskbarVisibilityChangeRequested?.Invoke(this, new TaskbarVisibilityEventArgs(true));
            }
        }
    }

    /// <summary>
    /// Follows whether an immersive (Windows 8 style) app is in the foreground; process-wide.
    /// </summary>
    public sealed class MetroHelper : DisposableBase
    {
        private const string ImmersiveWindowClass = "Windows.UI.Core.CoreWindow";

        private static readonly Lazy<MetroHelper> LazyInstance = new Lazy<MetroHelper>(() => new MetroHelper());

        private readonly ForegroundWindowHook _foregroundWindowHook = new ForegroundWindowHook();

        private MetroHelper()
        {
            _foregroundWindowHook.ForegroundWindowChanged += OnForegroundWindowChanged;
            _foregroundWindowHook.Hook();
        }

        public static MetroHelper Instance
        {
            get { return LazyInstance.Value; }
        }

        public event EventHandler ImmersiveForegroundChanged;

        public bool IsImmersiveAppInForeground { get; private set; }

        protected override void Dispose(bool disposeManaged)
        {
            _foregroundWindowHook.ForegroundWindowChanged -= OnForegroundWindowChanged;
            _foregroundWindowHook.Dispose();
        }

        private void OnForegroundWindowChanged(IntPtr window)
        {
            var className = new StringBuilder(256);
            var isImmersive = GetClassName(window, className, className.Capacity) > 0 && className.ToString() == ImmersiveWindowClass;
            if (isImmersive == IsImmersiveAppInForeground)
            {
                return;
            }

            IsImmersiveAppInForeground = isImmersive;
            ImmersiveForegroundChanged?.Invoke(this, EventArgs.Empty);
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr window, StringBuilder className, int maxCount);
    }
}
