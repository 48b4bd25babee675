namespace Tobii.GazeSelection.Common.SecureDesktop
{
    using System;

    /// <summary>
    /// Tells when the secure desktop (UAC prompt, lock screen) comes and goes.
    /// </summary>
    public interface ISecureDesktopWrapper : IDisposable
    {
        event EventHandler<SecureDesktopChangedEventArgs> SecureDesktopChanged;
    }

    public class SecureDesktopChangedEventArgs : EventArgs
    {
        public SecureDesktopChangedEventArgs(bool isActive)
        {
            IsActive = isActive;
        }

        public bool IsActive { get; private set; }
    }
}
