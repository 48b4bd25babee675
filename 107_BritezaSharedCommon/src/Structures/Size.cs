/*
 * Width-and-height value pair with value equality, text conversion through SizeConverter, and a
 * shared zero-sized Empty value.
 */
using System;
using System.ComponentModel;
using Briteza.Shared.Common.Structures.Serializers;

namespace Briteza.Shared.Common.Structures
{
    /// <summary>
    /// Represents a size.
    /// </summary>
    [TypeConverter(typeof(SizeConverter))]
    [Serializable]
    public record struct Size(double Width, double Height)
    {
        public static readonly Size Empty = new Size(0, 0);
    }
}
