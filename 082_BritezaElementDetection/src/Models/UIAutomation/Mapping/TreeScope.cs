/*
 * Bit flags for search range; Subtree is Element | Children | Descendants, which is 0x7.
 */
namespace Briteza.ElementDetection.Models.UIAutomation.Mapping
{
    using System;

    [Flags]
    public enum TreeScope
    {
        None = 0x0,
        Element = 0x1,
        Children = 0x2,
        Descendants = 0x4,
        Subtree = (Element | Children | Descendants),
        Parent = 0x8,
        Ancestors = 0x10,
    }
}
