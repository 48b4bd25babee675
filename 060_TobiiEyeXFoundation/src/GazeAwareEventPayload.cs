/*
 * Holds a single flag, HasGaze, as a property-bag object, readable through the typed property or
 * the HasGaze bag entry. CreateDeepCopy reproduces the flag and any extra properties in a new
 * instance.
 */
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Foundation
{
    public class GazeAwareEventPayload : InteractionObjectBase, ICopyable<GazeAwareEventPayload>
    {
        public bool HasGaze { get; set; }

        public GazeAwareEventPayload CreateDeepCopy()
        {
            var copy = new GazeAwareEventPayload() { HasGaze = HasGaze };
            if(ExtraProperties != null)
            {
                InteractionObjectBase copyBase = copy;
                CopyExtraProperties(ref copyBase);
            }

            return copy;
        }

        public object CreateDeepObjectCopy()
        {
            return CreateDeepCopy();
        }

        protected override System.Collections.Generic.Dictionary<string, IProperty> EnsureTypeProperties()
        {
            return EnsureFuncProperties().Properties;
        }
        private PropertyCollection<GazeAwareEventPayload> EnsureFuncProperties()
        {
            var propertyBag = new PropertyCollection<GazeAwareEventPayload>() { InteractionObject = this };
            // The bag entry reads and writes through the HasGaze auto-property, so both views
            // always agree.
            propertyBag.Properties = new System.Collections.Generic.Dictionary<string, IProperty> { { "HasGaze", new FuncProperty<GazeAwareEventPayload, bool>("HasGaze", payload => payload.HasGaze, (payload, value) => payload.HasGaze = value) { PropertyCollection = propertyBag } } };
            return propertyBag;
        }
    }
}
