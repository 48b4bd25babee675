namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Describes interaction modes.
    /// </summary>
    /// <remarks>
    /// Can be used to programmatically switch interaction modes of Eyex Engine. For instance, 
    /// on-screen keyboards can show <see cref="ActivationMode"/> and <see cref="PanningMode"/> buttons.
    /// </remarks>
    [System.CLSCompliant(true)]
    public enum InteractionModes
    {
        /// <summary>
        /// No interaction mode is in effect. Eye gaze will not drive mouse events, such as clicks,
        /// drags, etc.
        /// </summary>
        None = 0x0,

        /// <summary>
        /// Activation mode may be used to synthesize mouse clicks.
        /// </summary>
        /// <remarks>
        /// When ActivationMode is combined with <see cref="PanningMode"/> using the
        /// bitwise OR operator, the user can activate and drag-scroll items in the same interaction session.
        /// </remarks>
        ActivationMode = 0x1,

        /// <summary>
        /// Panning mode may be used to synthesize drags and mouse wheel rolls.
        /// </summary>
        /// <remarks>
        /// When PanningMode is combined with <see cref="ActivationMode"/> using the
        /// bitwise OR operator, the user can activate and drag-scroll items in the same interaction session.
        /// </remarks>
        PanningMode = 0x4
    }
}
