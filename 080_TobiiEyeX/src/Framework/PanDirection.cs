namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Describes valid pan commands.
    /// </summary>
    [System.CLSCompliant(true)]
    [System.Flags]
    public enum PanDirection
    {
        /// <summary>
        /// Do not pan.
        /// </summary>
        None = 0x0,
        
        /// <summary>
        /// Pan to the left.
        /// </summary>
        Left = 0x1,

        /// <summary>
        /// Pan to the right.
        /// </summary>
        Right = 0x2,

        /// <summary>
        /// Pan up.
        /// </summary>
        Up = 0x4,

        /// <summary>
        /// Pan down.
        /// </summary>
        Down = 0x8,

        /// <summary>
        /// Pan in all directions.
        /// </summary>
        All = 0xF
    }
}
