namespace ZalreRia.EyeAssist.Client.Settings
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Whether the user is typing, which overrides gaze interaction while it lasts.
    /// </summary>
    [DataContract]
    public class KeyboardTypingClientEventArgs : EventArgs
    {
        public KeyboardTypingClientEventArgs(bool isTyping)
        {
            IsTyping = isTyping;
        }

        [DataMember]
        public bool IsTyping { get; private set; }
    }
}
