namespace ZalreRia.EyeAssist.Client.InteractionFrameworkClient
{
    using System;

    /// <summary>
    /// The server's secure-desktop notifications as an event.
    /// </summary>
    public interface ISecureDesktopEvents
    {
        event EventHandler<SecureDesktopChangedEventArgs> SecureDesktopChanged;
    }
}
