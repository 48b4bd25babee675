/*
 * Bit flags for the origin of a mouse event; All combines the three, and there is no zero member.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    [Flags]
    public enum EventSourceType
    {
        Raw = 1,
        InjectedExternally = 2,
        InjectedInternally = 4,
        All = Raw | InjectedExternally | InjectedInternally,
    }
}
