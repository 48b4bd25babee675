namespace Tobii.Tech.NETCommon.Mathematics
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Represents a packed vector type.
    /// </summary>
    public interface IPackedVector
    {
        /// <summary>
        /// Returns an <see cref="Vector4"/> representation of this instance.
        /// </summary>
        /// <returns><see cref="Vector4"/> representation of this instance.</returns>
        Vector4 ToVector4();

        /// <summary>
        /// Overwrites the specific packed value by the passed <see cref="Vector4"/> value .
        /// </summary>
        /// <param name="vector">The vector representation of the packed value.</param>
        void PackFromVector4(Vector4 vector);
    }

    /// <summary>
    /// Represents a packed vector type with a <typeparamref name="TPacked"/> value.
    /// </summary>
    /// <typeparam name="TPacked">The type of the packed value.</typeparam>
    public interface IPackedVector<TPacked> : IPackedVector
    {
        /// <summary>
        /// Gets or sets the packed representation of this instance.
        /// </summary>
        TPacked PackedValue { get; set; }
    }
}
