/*
 * Contract for driving brightness across several screens toward a normalized target, with
 * adjustable fade durations, excludable screens and events raised when changes finish.
 */
using System;
using System.Collections.Generic;

namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    public interface IScreenDimmer : IDisposable
    {
        event EventHandler<BrightnessChangeEventArgs> BrightnessChangeFinished;
        event EventHandler<ScreenBrightnessChangeEventArgs> BrightnessScreenChangeFinished;

        bool SetNormalizedTargetBrightness(double value);
        bool Synchronize();
        bool Reset();
        void SetExcludedScreens(IEnumerable<string> screenDeviceNames);
        TimeSpan FadeInDuration { get; set; }
        TimeSpan FadeOutDuration { get; set; }
    }
}
