namespace Tobii.Tech.NETCommon.Mathematics
{
    /// <summary>
    /// Struct identifying a continuity type.
    /// </summary>
    public enum CurveContinuity
    {
        /// <summary>
        /// Smooth interpolation.
        /// </summary>
        Smooth,

        /// <summary>
        /// The curve takes on the value of the current key until it reaches the next key.
        /// </summary>
        Step
    }

    /// <summary>
    /// Struct identifying a curve type.
    /// </summary>
    public enum CurveLoopType
    {
        /// <summary>
        /// Maintain a constant value over iterations.
        /// </summary>
        Constant,

        /// <summary>
        /// Increase the value as the cycle continues.
        /// </summary>
        Cycle,

        /// <summary>
        /// Increase the value as the cycle continues by making the curve are continuous.
        /// </summary>
        CycleOffset,

        /// <summary>
        /// Make the curve move back and forth in the shape of a sine wave.
        /// </summary>
        Oscillate,

        /// <summary>
        /// Create a copy of the key at the opposite end of the curve,
        /// then create a linear ramp from the end point to the copied point.
        /// </summary>
        Linear
    }

    /// <summary>
    /// Struct identifying a tangent type.
    /// </summary>
    public enum CurveTangent
    {
        /// <summary>
        /// Horizontal (flat) tangent (the default value).
        /// </summary>
        Flat,

        /// <summary>
        /// 45 degree (sloped) tangent.
        /// </summary>
        Linear,

        /// <summary>
        /// Smooth tangent based on the slope of the curve at the key
        /// (Hermite interpolation uses the tangentIn and tangentOut values
        /// supplied to CurveKey to compute the interpolation between keys).
        /// </summary>
        Smooth
    }
}
