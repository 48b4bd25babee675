using System;
using Tobii.EyeX.Interaction.Modules.LedControl.Drawing;

namespace Tobii.EyeX.Interaction.Modules.LedControl
{
    /// <summary>
    /// An LED colour with 8-bit channels. Red, Green, Blue and Alpha give the channels as fractions
    /// of full intensity; Empty is transparent black. A colour is also a brush that paints itself.
    /// </summary>
    public struct Color : IBrush
    {
        public static readonly Color Empty = new Color(0, 0, 0, 0);

        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public float Red => R / 255f;
        public float Green => G / 255f;
        public float Blue => B / 255f;
        public float Alpha => A / 255f;

        public bool IsOpaque => A == 255;

        public Color GetColor(Bounds bounds, Vector2 point) => this;

        /// <summary>
        /// The same colour with its alpha scaled by the factor (clamped to 0..1).
        /// </summary>
        public Color WithMultipliedAlpha(float factor)
        {
            return new Color(R, G, B, ToByte(Alpha * factor));
        }

        public static Color FromRgb(float red, float green, float blue)
        {
            return FromRgba(red, green, blue, 1f);
        }

        /// <summary>
        /// Fractions outside 0..1 are clamped.
        /// </summary>
        public static Color FromRgba(float red, float green, float blue, float alpha)
        {
            return new Color(ToByte(red), ToByte(green), ToByte(blue), ToByte(alpha));
        }

        /// <summary>
        /// A fraction of 0 gives from and 1 gives to, channel by channel.
        /// </summary>
        public static Color Lerp(Color from, Color to, double fraction)
        {
            return new Color(Lerp(from.R, to.R, fraction), Lerp(from.G, to.G, fraction),
                Lerp(from.B, to.B, fraction), Lerp(from.A, to.A, fraction));
        }

        private static byte Lerp(byte from, byte to, double fraction)
        {
            return (byte)Math.Round(from + (to - from) * Math.Max(0.0, Math.Min(1.0, fraction)));
        }

        private static byte ToByte(float fraction)
        {
            return (byte)Math.Round(Math.Max(0f, Math.Min(1f, fraction)) * 255f);
        }

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }
}
