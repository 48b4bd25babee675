using System;
using System.Collections.Generic;

namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    /// <summary>
    /// Screen dimmer that can control screen brightness on all displays.
    /// </summary>
    public interface IScreenDimmer : IDisposable
    {
        /// <summary>
        /// Occurs when the animation is finished.
        /// </summary>
        event EventHandler<BrightnessChangeEventArgs> BrightnessChangeFinished;

        /// <summary>
        /// Occurs when a single screen's required (insta)dim animation is finished.
        /// </summary>
        event EventHandler<ScreenBrightnessChangeEventArgs> BrightnessScreenChangeFinished;

        /// <summary>
        /// Set brightness for all screens.
        /// </summary>
        /// <param name="value">Normalized brightness value.</param>
        /// <returns>True upon success.</returns>
        bool SetNormalizedTargetBrightness(double value);

        /// <summary>
        /// Synchronize the settled brightness of all the screens.
        /// </summary>
        /// <returns>True upon success.</returns>
        bool Synchronize();

        /// <summary>
        /// Reset brightness to a known default.
        /// </summary>
        /// <returns>True upon success</returns>
        bool Reset();

        /// <summary>
        /// Set fade in duration.
        /// </summary>
        TimeSpan FadeInDuration { get; set; }

        /// <summary>
        /// Set fade out duration.
        /// </summary>
        TimeSpan FadeOutDuration { get; set; }

        /// <summary>
        /// Tell the screen dimmer to not consider these screens when updating dim level.
        /// </summary>
        /// <param name="screenDeviceNames">Device names, example: \\.DISPLAY1, \\.DISPLAY2, or ...3, etc.</param>
        void SetExcludedScreens(IEnumerable<string> screenDeviceNames);
    }
}
