using System;

namespace Tobii.EyeX.Foundation
{
    /// <summary>
    /// Property attribute.
    /// </summary>
    /// <remarks>This attribute is used in conjunction with classes that support the <see cref="IPropertyBag" /> interface.</remarks>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class PropertyAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is cloned manually.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is cloned manually; otherwise, <c>false</c>.
        /// </value>
        public bool IsClonedManually { get; set; }
    }
}
