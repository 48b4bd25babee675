namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    using System;
    using System.Windows;

    /// <summary>
    /// Passed with the ScreenBoundsChanged event from ScreenActivator.
    /// </summary>
    public class ScreenBoundsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The bounds are set once in the constructor and are read-only afterwards.
        /// </summary>
        public Rect ScreenBounds { get; private set; }
        public ScreenBoundsChangedEventArgs(Rect screenBounds)
        {
            this.ScreenBounds = screenBounds;
        }
    }
}
