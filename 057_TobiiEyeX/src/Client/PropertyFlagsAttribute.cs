/*
 * Attribute that attaches a PropertyFlags value to any kind of code element, with the value fixed
 * by the constructor and readable through Flags. The SuppressMessage attributes silence a
 * code-analysis naming rule about the word Flags.
 */
using System;
using Tobii.Interaction.Client;

namespace Tobii.EyeX.Client
{
    [AttributeUsage(AttributeTargets.All)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags", Justification = "These things are called property flags.")]
    public sealed class PropertyFlagsAttribute : Attribute
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "flags", Justification = "These things are called property flags.")]
        public PropertyFlagsAttribute(PropertyFlags flags)
        {
            this.Flags = flags;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags", Justification = "These things are called property flags.")]
        public PropertyFlags Flags { get; private set; }
    }
}
