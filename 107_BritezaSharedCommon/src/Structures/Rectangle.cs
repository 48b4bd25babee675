using System;
using System.ComponentModel;
using Briteza.Shared.Common.Structures.Serializers;

namespace Briteza.Shared.Common.Structures
{
    /// <summary>
    /// Represents a rectangle by its top-left corner and its size.
    /// </summary>
    [TypeConverter(typeof(RectangleConverter))]
    [Serializable]
    public record struct Rectangle(double X, double Y, double Width, double Height);
}
