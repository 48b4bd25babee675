namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    /// <summary>
    /// Shape interface.
    /// </summary>
    public interface IShape : IScalable, IRotatable, ITranslatable, IFillable, IFadeable, IShearable
    {
        /// <summary>
        /// Axis aligned bounding box of this Shape.
        /// </summary>
        Bounds Bounds { get; }

        /// <summary>
        /// Axis aligned bounding box of this Shape before Scale/Rotate/Translate/Shear transform.
        /// </summary>
        Bounds LocalBounds { get; }

        /// <summary>
        /// Convert from global to local (post-scale, rotate, translate, and shear frame, proceeding LIFO) coordinate frame if the point is within the inverted bounds.
        /// </summary>
        /// <param name="point">The global point to convert. This will be mutated.</param>
        /// <returns>True if the converted point is within the inverted bounds (for AABBs, it is a cheap test). If false, the mutated global point will be unchanged.</returns>
        bool TryConvertToLocalPoint(ref Vector2 point);

        /// <summary>
        /// Convert from local (post-scale, rotate, translate, and shear frame, proceeding LIFO) to global coordinate frame.
        /// </summary>
        /// <param name="point">The local point to convert. This will be mutated.</param>
        void ConvertToGlobalPoint(ref Vector2 point);

        /// <summary>
        /// Convenience to check if point is within shape coordinates.
        /// </summary>
        /// <param name="point">Point (in global coordinate frame).</param>
        /// <returns>True if contained.</returns>
        bool ContainsPoint(Vector2 point);

        /// <summary>
        /// Convenience to check if point is within shape coordinates.
        /// </summary>
        /// <param name="x">Point x (in global coordinate frame).</param>
        /// <param name="y">Point y (in global coordinate frame).</param>
        /// <returns>True if contained.</returns>
        bool ContainsPoint(float x, float y);

        /// <summary>
        /// Check if a point is within shape coordinates before translation.
        /// </summary>
        /// <param name="point">Point (in local coordinate frame).</param>
        /// <returns>True if contained.</returns>
        bool ContainsLocalPoint(Vector2 point);

        /// <summary>
        /// Check if a point is within shape coordinates before translation.
        /// </summary>
        /// <param name="x">Point x (in local coordinate frame).</param>
        /// <param name="y">Point y (in local coordinate frame).</param>
        /// <returns>True if contained.</returns>
        bool ContainsLocalPoint(float x, float y);
    }
}
