/*
 * Attribute that tags any code element with a PropertyFlags value, which can be read back through
 * reflection.
 */
using System;
using Tobii.EyeX.Client;

namespace Tobii.EyeX.Model
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PropertyFlagsAttribute : Attribute
    {
        public PropertyFlagsAttribute(PropertyFlags flags)
        {
            this.Flags = flags;
        }

        /// <summary>
        /// Set only by the constructor, so it cannot be changed from outside.
        /// </summary>
        public PropertyFlags Flags { get; private set; }
    }
}
