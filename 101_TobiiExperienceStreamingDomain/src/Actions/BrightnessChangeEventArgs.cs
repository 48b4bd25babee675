/*
 * Immutable result of a completed brightness change, raised through BrightnessChangeFinished on
 * IScreenDimmer and IDimFeature. It says whether the change was cancelled, its direction and
 * cause, how many screens and display devices took part, and the restoration data captured at that
 * moment.
 */
using System;
using Tobii.Experience.Streaming.Domain.Features;

namespace Tobii.Experience.Streaming.Domain.Actions
{
    public sealed class BrightnessChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Parameter order differs from property order: dimState is second and cause fifth, so pass
        /// arguments by name when adding fields.
        /// </summary>
        public BrightnessChangeEventArgs(bool cancelled, BrightnessChangeDimState dimState, int screenCount, 
            int displayDeviceCount, BrightnessChangeCause cause, BrightnessRestorationData brightnessRestorePoints)
        {
            Cancelled = cancelled;
            ScreenCount = screenCount;
            DisplayDeviceCount = displayDeviceCount;
            DimState = dimState;
            Cause = cause;
            BrightnessRestorePoints = brightnessRestorePoints;
        }

        public bool Cancelled { get; }
        public BrightnessChangeDimState DimState { get; }
        public int ScreenCount { get; }
        public int DisplayDeviceCount { get; }

        public BrightnessChangeCause Cause { get; }

        public BrightnessRestorationData BrightnessRestorePoints { get; } // provides all the current screens brightness, which is to be used for restoration later
    }
}
