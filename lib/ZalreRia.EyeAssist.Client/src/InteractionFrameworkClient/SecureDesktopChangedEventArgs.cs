namespace ZalreRia.EyeAssist.Client.InteractionFrameworkClient
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Whether the secure desktop (sign-in, elevation prompt) is now shown.
    /// </summary>
    [DataContract]
    public class SecureDesktopChangedEventArgs : EventArgs
    {
        public SecureDesktopChangedEventArgs(bool isActive)
        {
            IsActive = isActive;
        }

        [DataMember]
        public bool IsActive { get; private set; }
    }
}
