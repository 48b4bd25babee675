namespace ZalreRia.EyeAssist.Client.Settings
{
    using System;

    /// <summary>
    /// The server paused or resumed interaction; on resume it also tells the override states to apply.
    /// </summary>
    public class PausedStatusEventArgs : EventArgs
    {
        public PausedStatusEventArgs(bool isPaused, bool isMouseOverride = false, bool isKeyboardTyping = false)
        {
            IsPaused = isPaused;
            IsMouseOverride = isMouseOverride;
            IsKeyboardTyping = isKeyboardTyping;
        }

        public bool IsPaused { get; private set; }

        public bool IsMouseOverride { get; private set; }

        public bool IsKeyboardTyping { get; private set; }
    }
}
