/*
 * Immutable data for the end of one screen's brightness animation, with its target, the screen and
 * that screen's index.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    public sealed class ScreenBrightnessChangeEventArgs : EventArgs
    {
        public ScreenBrightnessChangeEventArgs(bool cancelled, double normalizedTargetBrightness,
            IDimmableScreen screen, int screenIndex)
        {
            Cancelled = cancelled;
            NormalizedTargetBrightness = normalizedTargetBrightness;
            ScreenTarget = screen;
            ScreenIndex = screenIndex;
        }

        public bool Cancelled { get; }

        public double NormalizedTargetBrightness { get; }

        public IDimmableScreen ScreenTarget { get; }

        /// <summary>
        /// Position in the dimmer's screen array of the first screen with the same DeviceName.
        /// </summary>
        public int ScreenIndex { get; }
    }
}
