/*
 * Maps an interaction object's runtime type to the InteractionObjectType declared by an
 * InteractionObjectTypeAttribute on its class, or to Unknown when there is none. Results, Unknown
 * included, are cached per type in a concurrent dictionary, so reflection runs once per type
 * unless threads race.
 */
using System.Collections.Concurrent;
using Tobii.EyeX.Common.Extensions;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Framework
{
    public class InteractionObjectTypeAttribute : System.Attribute
    {
        public InteractionObjectType Type { get; set; }

        public InteractionObjectTypeAttribute(InteractionObjectType type)
        {
            Type = type;
        }
    }

    public static class IInteractionObjectExtensions
    {
        static readonly ConcurrentDictionary<System.Type, InteractionObjectType> _cachedInteractionObjectTypes = new ConcurrentDictionary<System.Type, InteractionObjectType>();

        public static InteractionObjectType GetInteractionObjectType(this IInteractionObject self)
        {
            InteractionObjectType type;
            if (!_cachedInteractionObjectTypes.TryGetValue(self.GetType(), out type))
            {
                InteractionObjectTypeAttribute attribute;
                if (self.GetType().TryGetAttribute<InteractionObjectTypeAttribute>(out attribute, false))
                {
                    type = attribute.Type;
                }
                else
                {
                    type = InteractionObjectType.Unknown;
                }

                // When two threads race, both compute the same value and the second TryAdd is
                // ignored.
                _cachedInteractionObjectTypes.TryAdd(self.GetType(), type);
            }

            return type;
        }
    }
}
