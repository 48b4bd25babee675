/*
 * Lists three face identification outcomes, numbered from one.
 */
using System;

namespace Tobii.Interaction.Framework
{
    [CLSCompliant(true)]
    public enum FaceIdStatus
    {
        /// <summary>
        /// Zero has no name here, so a default value matches none of these members.
        /// </summary>
        Recognized = 1,
        NotRecognized = 2,
        Unknown = 3,
    }
}
