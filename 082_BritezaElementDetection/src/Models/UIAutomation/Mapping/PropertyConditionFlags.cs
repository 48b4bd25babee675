/*
 * Bit flags converted by ToNative for native property conditions, combinable with |.
 */
namespace Briteza.ElementDetection.Models.UIAutomation.Mapping
{
    using System;

    [Flags]
    public enum PropertyConditionFlags
    {
        None = 0,
        IgnoreCase = 0x1,
        MatchSubstring = 0x2,
    }
}
