/*
 * Shadows Data and BoundsType from IBounds so each can be marked as a reflected property under its
 * own name for reflection-based handling.
 */
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Reflection;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    public interface IBoundsWithReflectionMetadata : IBounds
    {
        [Property]
        [ReflectingPropertyName("Data")]
        new IPropertyBag Data { get; }

        [Property]
        [ReflectingPropertyName("BoundsType")]
        new BoundsType BoundsType { get; }

    }
}
