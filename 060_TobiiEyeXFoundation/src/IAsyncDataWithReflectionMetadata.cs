/*
 * Exposes an interaction object type and a data property bag, each tagged so the reflection layer
 * reads them under the names Type and Data.
 */
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Reflection;

namespace Tobii.EyeX.Foundation
{
    public interface IAsyncDataWithReflectionMetadata
    {
        [Property]
        [ReflectingPropertyName("Type")]
        Tobii.Interaction.Framework.InteractionObjectType Type { get; }

        [Property]
        [ReflectingPropertyName("Data")]
        IPropertyBag Data { get; }
    }
}
