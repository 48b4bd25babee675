/*
 * A width and height pair that the constructor keeps non-negative, throwing on either negative
 * value. Zero is allowed, and Empty is the zero size.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Internal
{
    internal struct Size
    {
        public static readonly Size Empty = new Size(0, 0);

        public Size(float width, float height)
        {
            if (width < 0)
            {
                throw new ArgumentException("width must be zero or greater");
            }

            if (height < 0)
            {
                throw new ArgumentException("height must be zero or greater");
            }

            Width = width;
            Height = height;
        }

        /// <summary>
        /// The setters are private, so the values can change only inside the struct.
        /// </summary>
        public float Width { get; private set; }

        public float Height { get; private set; }
    }
}
