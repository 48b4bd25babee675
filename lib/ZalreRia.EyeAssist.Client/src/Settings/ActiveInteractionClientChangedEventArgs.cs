namespace ZalreRia.EyeAssist.Client.Settings
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Tells a client whether it now handles interaction (is the active interaction client), with the
    /// states that go with it: the global pause and the mouse and keyboard overrides.
    /// </summary>
    [DataContract]
    public class ActiveInteractionClientChangedEventArgs : EventArgs
    {
        public ActiveInteractionClientChangedEventArgs(bool isActive, bool isGlobalPaused, bool isMouseOverride, bool isKeyboardTyping)
        {
            IsActive = isActive;
            IsGlobalPaused = isGlobalPaused;
            IsMouseOverride = isMouseOverride;
            IsKeyboardTyping = isKeyboardTyping;
        }

        [DataMember]
        public bool IsActive { get; private set; }

        [DataMember]
        public bool IsGlobalPaused { get; private set; }

        [DataMember]
        public bool IsMouseOverride { get; private set; }

        [DataMember]
        public bool IsKeyboardTyping { get; private set; }
    }
}
