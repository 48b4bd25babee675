using System;

namespace Tobii.Interaction.Framework
{
    /// <summary>
    /// Defines common masks weights.
    /// </summary>
    [CLSCompliant(true)]
    public class MaskWeights
    {
        /// <summary>
        /// No relevancy at all
        /// </summary>
        public const byte None = 0;

        /// <summary>
        /// A normal relevancy
        /// </summary>
        public const byte Default = 1;

        /// <summary>
        /// Very high relevancy
        /// </summary>
        public const byte High = 255;
    }
}
