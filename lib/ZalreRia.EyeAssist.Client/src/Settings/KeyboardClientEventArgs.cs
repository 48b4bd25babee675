namespace ZalreRia.EyeAssist.Client.Settings
{
    using System;
    using System.Runtime.Serialization;
    using System.Windows.Input;

    /// <summary>
    /// The kind of a keyboard event seen by the server.
    /// </summary>
    public enum KeyboardEvent
    {
        KeyDown,
        KeyUp,
        SysKeyDown,
        SysKeyUp
    }

    /// <summary>
    /// A key event seen by the server's input hooks.
    /// </summary>
    [DataContract]
    public class KeyboardClientEventArgs : EventArgs
    {
        public KeyboardClientEventArgs(Key key, KeyboardEvent eventType, bool injected)
        {
            Key = key;
            EventType = eventType;
            Injected = injected;
        }

        [DataMember]
        public Key Key { get; private set; }

        [DataMember]
        public KeyboardEvent EventType { get; private set; }

        /// <summary>
        /// True for key events made by a program rather than by the keyboard.
        /// </summary>
        [DataMember]
        public bool Injected { get; private set; }
    }
}
