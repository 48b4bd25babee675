using System;

namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    /// <summary>
    /// Event arguments for notifying when the brightness on a particular screen has changed
    /// </summary>
    public sealed class ScreenBrightnessChangeEventArgs : EventArgs
    {
        public ScreenBrightnessChangeEventArgs(bool cancelled, double normalizedTargetBrightness, IDimmableScreen screen, int screenIndex)
        {
            Cancelled = cancelled;
            NormalizedTargetBrightness = normalizedTargetBrightness;
            ScreenTarget = screen;
            // Index within the screen array of the animation run; -1 when the device name was not
            // found in it.
            ScreenIndex = screenIndex;
        }

        /// <summary>
        /// True if a brightness change on the screen was canceled and the future operations should reset to previous brightness level
        /// </summary>
        public bool Cancelled { get; }
        /// <summary>
        /// The target brightness for this change operation
        /// </summary>
        public double NormalizedTargetBrightness { get; }
        /// <summary>
        /// The screen which is changed
        /// </summary>
        public IDimmableScreen ScreenTarget { get; }
        /// <summary>
        /// The index of the changed screen, unique at a given moment
        /// </summary>
        public int ScreenIndex { get; }
}
}
