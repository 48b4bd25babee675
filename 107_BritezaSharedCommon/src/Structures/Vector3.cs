using System;
using System.ComponentModel;
using Briteza.Shared.Common.Structures.Serializers;

namespace Briteza.Shared.Common.Structures
{
    /// <summary>
    /// Represents a vector in 3D space.
    /// </summary>
    [TypeConverter(typeof(Vector3Converter))]
    [Serializable]
    public record struct Vector3(double X, double Y, double Z)
    {
        /// <summary>
        /// Equal by value to default(Vector3), since all three fields are 0.
        /// </summary>
        public static readonly Vector3 Zero = new Vector3(0, 0, 0);
    }
}
