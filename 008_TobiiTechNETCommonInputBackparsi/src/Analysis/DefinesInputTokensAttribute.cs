/*
 * Marker attribute with no members, allowed only on assemblies.
 */
using System;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class DefinesInputTokensAttribute
        : Attribute
    {
    }
}
