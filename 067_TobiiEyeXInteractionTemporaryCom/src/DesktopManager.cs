namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    using System;
    using System.Text;
    using Tobii.Tech.NETCommon.ClrExtensions;
    using Tobii.Tech.NETCommon.Interop;
    using Tobii.Tech.NETCommon.Logging;

    /// <summary>
    /// Keeps track of desktop switches (e.g. when the UAC prompt appears)
    /// One could imagine expanding this to also keep track of when the screen buffer becomes inactive (see winlogon.exe or logonui.exe)
    /// </summary>
    public sealed class DesktopManager : DisposableBase
    {
        /// <summary>
        /// Constructs a desktop manager from a user32 facade.
        /// </summary>
        /// <param name="user32">The user32 facade to be used.</param>
        public DesktopManager(User32Facade user32)
        {
            _user32 = user32;
            // The delegate is stored in a field before it is handed to native code, so the garbage
            // collector cannot reclaim it while the hook is installed.
            _desktopSwitchCallback = DesktopSwitchCallback;

            // The input desktop is opened here only to log its name at startup.
            var windowHandleForCurrentInputDestkop = _user32.OpenInputDesktop(0, false, 0);
            var currentInputDesktopName = GetDesktopNameFrom(windowHandleForCurrentInputDestkop);
            if (windowHandleForCurrentInputDestkop != IntPtr.Zero)
            {
                _user32.CloseDesktop(windowHandleForCurrentInputDestkop);
            }

            this.LogDebug($"Started on desktop name: <{currentInputDesktopName}>");
        }

        /// <summary>
        /// Raised when a desktop switch has occurred.
        /// </summary>
        public event EventHandler DesktopChanged = delegate { };

        /// <summary>
        /// Start listening for relevant desktop switch events
        /// </summary>
        public void StartListening()
        {
            // With an out-of-context hook, Windows calls back on the thread that installs the
            // hook, so that thread needs a message loop. Both event bounds are the same, so only
            // desktop switches are reported.
            _desktopSwitchEventHandle = _user32.SetWinEventHook(User32Facade.SystemDesktopswitch,
                User32Facade.SystemDesktopswitch, IntPtr.Zero,
                _desktopSwitchCallback, 0, 0, WinEventSkipOwnProcess);
        }

        /// <summary>
        /// Checks the input desktop handle to see if the current desktop is the "default" desktop
        /// </summary>
        /// <returns>True if the current desktop is the "default" desktop, false otherwise</returns>
        public bool IsDefaultDesktopActive()
        {
            var currentDesktop = _user32.OpenInputDesktop(0, false, 0);
            if (currentDesktop == IntPtr.Zero)
            {
                this.LogDebug("Could not get a handle to the current desktop. Likely it's not the desktop we are running on then.");
                return false;
            }

            var name = GetDesktopNameFrom(currentDesktop);
            // Matches any name that contains "default" in any case, not only an exact "Default".
            if (name.IndexOf("default", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // The handle opened above is closed on both the true and the false path.
                _user32.CloseDesktop(currentDesktop);
                return true;
            }

            _user32.CloseDesktop(currentDesktop);
            return false;
        }

        /// <summary>
        /// Get the name of a desktop from a handle, e.g. "Winlogon" or "Default" etc.
        /// </summary>
        /// <param name="desktopHandle">Handle to the desktop</param>
        /// <returns>The name of the desktop</returns>
        private string GetDesktopNameFrom(IntPtr desktopHandle)
        {
            uint bytesWritten;
            var buffer = new byte[255];
            // bytesWritten includes the terminating null. For example, "Default" yields 8 bytes
            // and 7 are kept. The 255-byte buffer bounds the name length.
            _user32.GetUserObjectInformation(desktopHandle, 2, buffer, 255, out bytesWritten);

            if (bytesWritten > 0)
            {
                // We remove the terminating \0 when returning the name
                var nameBytes = new byte[bytesWritten - 1];
                Array.Copy(buffer, nameBytes, (bytesWritten - 1));
                return Encoding.Default.GetString(nameBytes);
            }

            // Reached when the call wrote nothing.
            return "";
        }

        /// <summary>
        /// Override from IDisposable
        /// </summary>
        protected override void DisposeNativeResources()
        {
            base.DisposeNativeResources();

            // Unregister the desktop switch callback when this is disposed (triad like behaviour in effect)
            if (_desktopSwitchEventHandle != IntPtr.Zero)
            {
                // The hook is only removed if StartListening installed one. The callback reference
                // is dropped after unhooking, so native code can no longer reach it.
                _user32.UnhookWinEvent(_desktopSwitchEventHandle);
                _desktopSwitchEventHandle = IntPtr.Zero;
                _desktopSwitchCallback = null;
            }
        }

        /// <summary>
        /// Handles desktop switch events and forwards signal
        /// </summary>
        private void DesktopSwitchCallback(IntPtr hwineventhook, uint eventtype, IntPtr hwnd, Int32 idobject, Int32 idchild, uint dweventthread, uint dwmseventtime)
        {
            // Handlers receive null event args, not EventArgs.Empty.
            this.DesktopChanged(this, null);
        }

        /// <summary>
        /// Flag passed to SetWinEventHook so that events raised by this process are skipped.
        /// </summary>
        private const uint WinEventSkipOwnProcess = 2;

        /// <summary>
        /// User32 need to be kept alive throughout the lifetime of this object. Note that there are copies in the Cursor control (and probably other places)
        /// </summary>
        private readonly User32Facade _user32;

        /// <summary>
        /// User32 won't keep a strong reference to the delegate, and we must make sure it's kept alive since it's actually invoked from native code, hence the GC shouldn't move it.
        /// </summary>
        private User32Facade.WinEventDelegate _desktopSwitchCallback;

        /// <summary>
        /// Set on instantiation if we can correctly hook into the desktop switch event
        /// </summary>
        private IntPtr _desktopSwitchEventHandle;
    }
}
