/*
 * Immutable per-screen payload for BrightnessScreenChangeFinished, giving the dim direction and
 * the index of the screen that finished.
 */
using System;

namespace Tobii.Experience.Streaming.Domain.Actions
{
    public sealed class ScreenBrightnessChangeEventArgs : EventArgs
    {
        public ScreenBrightnessChangeEventArgs(BrightnessChangeDimState dimState, int screenIndex)
        {
            DimState = dimState;
            ScreenIndex = screenIndex;
        }

        public BrightnessChangeDimState DimState { get; }
        public int ScreenIndex { get; }
    }
}
