/*
 * Re-declares the behavior interface's BehaviorType and Data with the new modifier so they can
 * carry the reflection attributes that name them.
 */
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Reflection;

namespace Tobii.EyeX.Foundation
{
    public interface IBehaviorWithReflectionMetadata : Framework.IBehavior
    {

        [Property]
        [ReflectingPropertyName("BehaviorType")]
        new Tobii.Interaction.Framework.BehaviorType BehaviorType { get; }

        [Property]
        [ReflectingPropertyName("Data")]
        new IPropertyBag Data { get; }
    }
}
