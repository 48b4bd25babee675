/*
 * Composites a source color over a destination color with the source-over rule, in two forms.
 * Blend works on straight (unpremultiplied) channels, and PreMultiplyBlend expects channels
 * already multiplied by alpha.
 */
namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    public static class AlphaBlending
    {
        private const float Epsilon = 1E-06f;

        public static Color Blend(Color src, Color dst)
        {
            float dstWeight = 1 - src.Alpha;
            // An opaque destination keeps the output alpha at 1, so the channels mix directly;
            // e.g. source red 1 at alpha 0.25 over opaque red 0 gives red 0.25.
            if (dst.IsOpaque)
            {
                float red = src.Red * src.Alpha + dst.Red * dstWeight;
                float green = src.Green * src.Alpha + dst.Green * dstWeight;
                float blue = src.Blue * src.Alpha + dst.Blue * dstWeight;
                return Color.FromRgba(red, green, blue, 1);
            }
            else
            {
                float a = src.Alpha + dst.Alpha * dstWeight;
                // A near-zero combined alpha would blow up the division below, so a fixed color is
                // returned instead.
                if (a < Epsilon)
                {
                    return KnownColor.Black;
                }

                float red = (src.Red * src.Alpha + dst.Red * dst.Alpha * dstWeight) / a;
                float green = (src.Green * src.Alpha + dst.Green * dst.Alpha * dstWeight) / a;
                float blue = (src.Blue * src.Alpha + dst.Blue * dst.Alpha * dstWeight) / a;
                return Color.FromRgba(red, green, blue, a);
            }
        }

        public static Color PreMultiplyBlend(Color src, Color dst)
        {
            float dstWeight = 1 - src.Alpha;
            float alpha = src.Alpha + dst.Alpha * dstWeight;
            float red = src.Red + dst.Red * dstWeight;
            float green = src.Green + dst.Green * dstWeight;
            float blue =  src.Blue + dst.Blue * dstWeight;
            return Color.FromRgba(red, green, blue, alpha);
        }
    }
}
