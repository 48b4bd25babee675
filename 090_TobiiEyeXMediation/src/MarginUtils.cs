/*
 * Enlarges a screen's bounds and its physical size by the same margin in millimetres on every
 * side, changing both ref arguments in place. A negative margin throws. A zero or NaN margin,
 * empty bounds or an empty size leave both arguments unchanged.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Mediation
{
    public static class MarginUtils
    {
        public static void ApplyMargin(ref Rectangle screenBounds, ref Size screenSize, double marginMillimeters)
        {
            if (marginMillimeters < 0)
            {
                throw new Exception("Invalid margin: " + marginMillimeters + ". Margin must be zero or positive");
            }

            // The negated comparison returns for zero and also for NaN, which slips past the
            // negative check.
            if (!(marginMillimeters > 0)) { return; }
            if (screenBounds.IsEmpty) { return; }
            if (screenSize.IsEmpty) { return; }

            var marginCombined = marginMillimeters * 2;
            var enlargedSizeMm = new Size(screenSize.Width + marginCombined, screenSize.Height + marginCombined);

            // Example: a 500 x 300 mm screen with a 10 mm margin becomes 520 x 320, so scaleX is
            // 1.04. With bounds 1920 wide, xInflate is 1920 * 0.04 = 76.8, which is the combined
            // 20 mm in this screen's units.
            var scaleX = enlargedSizeMm.Width / screenSize.Width;
            var scaleY = enlargedSizeMm.Height / screenSize.Height;

            // expand bounding boxes by equal amounts on all sides
            var xInflate = screenBounds.Width * (scaleX - 1);
            var yInflate = screenBounds.Height * (scaleY - 1);
            screenBounds.Inflate(xInflate, yInflate);

            // increase screen real world size
            screenSize.Width += marginCombined;
            screenSize.Height += marginCombined;
        }
    }
}
