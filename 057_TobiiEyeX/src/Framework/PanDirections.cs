using System;

namespace Tobii.EyeX.Framework {
    /// <summary>
    /// The panning directions for a panning surface.
    /// </summary>
    [Flags]
    public enum PanDirections {
        /// <summary>
        /// The surface should not be panned in any direction.
        /// </summary>
        None = 0,

        /// <summary>
        /// The surface should be panned to the left revealing bounds on the left.
        /// </summary>
        Left = 1 << 0,

        /// <summary>
        /// The surface should be panned to the right revealing bounds on the right.
        /// </summary>
        Right = 1 << 1,

        /// <summary>
        /// The surface should be panned upwards revealing bounds at the top.
        /// </summary>
        Up = 1 << 2,

        /// <summary>
        /// The surface should be panned downwards revealing bounds on the bottom.
        /// </summary>
        Down = 1 << 3,

        /// <summary>
        /// The surface should be panned in all directions.
        /// </summary>
        All = Left | Right | Up | Down
    }

}
