/*
 * Produces two-dimensional key layouts for two keyboard models from one set of millimetre offsets.
 * Each method fills a KeyboardLedLayoutTemplate and has LedLayoutTemplates place standard-size
 * keys from a top-left origin. It then shifts the whole list so its horizontal centre sits at x =
 * 0 and builds the read-only result. Both methods use identical template values, so they return
 * the same layout.
 */
using System.Collections.Generic;
using Tobii.EyeX.Interaction.Modules.LedControl.Internal;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Device.GSdk
{
    /// <summary>
    /// Factory for Logitech keyboard layouts
    /// </summary>
    internal class LogitechLayoutFactory
    {
        /// <summary>
        /// Create a three dimensional coordinate system based on a known layout
        /// </summary>
        public static IReadOnlyList<Led> CreateLogitechG810Layout()
        {
            // The QWERTY block starts at u = 0, and the other left offsets in the template are
            // given on the same axis in millimetres.
            const float qwertyLeft = 0f;

            var templateG810 = new KeyboardLedLayoutTemplate
            {
                KeyboardTopRowVMillimeters = 0f,
                KeyboardTopRowPlusOneVMillimeters = 23f,
                KeyboardTopRowPlusOneUMillimeters = qwertyLeft,
                KeyboardSystemKeysLeftUMillimeters = 293f,
                KeypadLeftUMillimeters = 357f,
                FunctionKeyGroupF1ToF4LeftUMillimeters = 33f,
                FunctionKeyGroupF5ToF8LeftUMillimeters = 121f,
                FunctionKeyGroupF9ToF12LeftUMillimeters = 209f,
            };
            var builder = new LedBuilder2D().SetStandardKeySize().Location(0f, 0f, LocationReference.TopLeft);
            var ledList = LedLayoutTemplates.AddStandardKeyboardLayoutTemplateFromKnownLocations(new LedListBuilder(105), builder, templateG810);
            var bounds = ledList.Bounds;
            // Translates by -(MinX + width / 2), which centres the layout horizontally and leaves
            // y and z unchanged. For example, keys spanning 0 to 440 mm would move to -220 to 220.
            ledList.Transform(Matrix.CreateTranslation(-bounds.MinX - (bounds.MaxX - bounds.MinX) / 2f, 0, 0));
            return ledList.Build();
        }

        /// <summary>
        /// Create a three dimensional coordinate system based on a known layout
        /// </summary>
        public static IReadOnlyList<Led> CreateLogitechG910Layout()
        {
            const float qwertyLeft = 0f;

            // Holds the same values as the G810 template, so the G910 layout matches it key for
            // key.
            var templateG810 = new KeyboardLedLayoutTemplate
            {
                KeyboardTopRowVMillimeters = 0f,
                KeyboardTopRowPlusOneVMillimeters = 23f,
                KeyboardTopRowPlusOneUMillimeters = qwertyLeft,
                KeyboardSystemKeysLeftUMillimeters = 293f,
                KeypadLeftUMillimeters = 357f,
                FunctionKeyGroupF1ToF4LeftUMillimeters = 33f,
                FunctionKeyGroupF5ToF8LeftUMillimeters = 121f,
                FunctionKeyGroupF9ToF12LeftUMillimeters = 209f,
            };
            var builder = new LedBuilder2D().SetStandardKeySize().Location(0f, 0f, LocationReference.TopLeft);
            var ledList = LedLayoutTemplates.AddStandardKeyboardLayoutTemplateFromKnownLocations(new LedListBuilder(105), builder, templateG810);
            var bounds = ledList.Bounds;
            // Applies the same centring as CreateLogitechG810Layout, computed from this list's own
            // bounds.
            ledList.Transform(Matrix.CreateTranslation(-bounds.MinX - (bounds.MaxX - bounds.MinX) / 2f, 0, 0));
            return ledList.Build();
        }
    }
}
