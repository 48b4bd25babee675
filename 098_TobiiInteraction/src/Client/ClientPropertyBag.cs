/*
 * Enums for property bags: combinable per-property flags, the object or array kind of a bag, and
 * the kind of value a property holds.
 */
using System;

namespace Tobii.Interaction.Client
{
    [CLSCompliant(true)]
    [Flags]
    public enum PropertyFlags
    {
        None = 0,
        NonRemoveable = 1 << 0,
        ManualCloning = 1 << 1
    }

    [CLSCompliant(true)]
    public enum PropertyBagType
    {
        Object = 1,
        Array
    }

    [CLSCompliant(true)]
    public enum PropertyValueType
    {
        /// <summary>
        /// Numbering starts at 1, so a zeroed value names no member.
        /// </summary>
        Empty = 1,
        Object,
        Integer,
        Real,
        String,
        Blob
    }
}
