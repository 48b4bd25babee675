/*
 * Contract for fading zone brightness up and down in steps, by keyboard region or zone group, and
 * for setting every zone at once. Several calls return a BrightnessState to report progress or
 * limits. Initialize returns a success flag, ReleaseLights ends use, and an event reports go-dark
 * changes.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight
{
    public interface IKeyboardLightManager
    {
        /// <summary>
        /// Deltas are bytes, so a single step is limited to 0–255.
        /// </summary>
        void ReduceBrightnessForAllKeyboardZones(byte lightFadeOutDeltaValue);
        void ReduceBrightnessForKeyboardZones(byte lightFadeOutDeltaValue, int minBrightness);
        void AddBrightnessForAllKeyboardZones(byte lightFadeOutDeltaValue);

        void AddBrightnessToAllZones(byte lightFadeInDeltaValue);

        void AddBrightnessToAllZonesExceptKeyboard(byte lightFadeInDeltaValue);
        BrightnessState ReduceBrightnessToAllZonesExceptKeyboard(byte lightFadeOutDeltaValue);
        bool Initialize();
        
        BrightnessState AddBrightnessForKeyboardRegion(int keyboardRegion,
            byte fadeInDeltaValue, int fadeInDivider = 1);

        BrightnessState ReduceBrightnessForRegion(int keyboardRegion, byte fadeOutDeltaValue,
            int fadeOutDivider = 1);

        void ReleaseLights();
        void SetBrightnessForAllZones(int brightness);
        int GlobalMinBrightness { get; }
        int ZeroBrightness { get; }
        int GlobalMaxBrightness { get; }

        event EventHandler<GoDarkEventArgs> GoDarkEnabledChanged;

        BrightnessState ReduceBrightnessForkeyboardAndLogo(byte lightFadeOutDeltaValue);
        void ReduceBrightnessForChassiLights(byte lightFadeOutDeltaValue);
    }
}
