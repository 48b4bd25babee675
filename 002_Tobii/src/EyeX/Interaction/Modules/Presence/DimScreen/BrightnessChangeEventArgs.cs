/*
 * Immutable data for the end of a brightness change across all screens: whether it was cut short,
 * the target brightness, the screen and device counts, and whether an animation or a reset caused
 * it.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    public sealed class BrightnessChangeEventArgs : EventArgs
    {
        public BrightnessChangeEventArgs(bool cancelled, double normalizedTargetBrightness, int screenCount, int displayDeviceCount, BrightnessChangeCause cause)
        {
            Cancelled = cancelled;
            ScreenCount = screenCount;
            DisplayDeviceCount = displayDeviceCount;
            NormalizedTargetBrightness = normalizedTargetBrightness;
            Cause = cause;
        }

        public bool Cancelled { get; }

        public double NormalizedTargetBrightness { get; }

        public int ScreenCount { get; }

        /// <summary>
        /// Sum of every screen's device instance paths, so one screen with two paths counts two.
        /// </summary>
        public int DisplayDeviceCount { get; }

        public BrightnessChangeCause Cause { get; }
    }
}
