/*
 * Holds the fixation data mode as a property-bag object, so the mode can be read and written
 * through the typed FixationDataMode property or by name through the entry built in
 * EnsureFuncProperties. Create turns an incoming bag into a payload, taking the mode from its own
 * entry and copying every other entry as an extra property. CreateDeepCopy goes the other way,
 * making a new payload with the same mode and handing any extra properties to the base's copy
 * routine.
 */
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    public class FixationDataPayload : InteractionObjectBase, ICopyable<FixationDataPayload>
    {
        private FixationDataMode _mode;

        public FixationDataMode FixationDataMode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public FixationDataPayload CreateDeepCopy()
        {
            var copy = new FixationDataPayload { _mode = _mode };
            if(ExtraProperties != null)
            {
                // CopyExtraProperties takes a ref InteractionObjectBase, and a ref argument must
                // be a variable of exactly that type, so the copy is first held in a base-typed
                // local.
                InteractionObjectBase copyBase = copy;
                CopyExtraProperties(ref copyBase);
            }

            return copy;
        }

        public object CreateDeepObjectCopy()
        {
            return CreateDeepCopy();
        }

        public static FixationDataPayload Create(IPropertyBag sourceBag)
        {
            var fixationDataMode = sourceBag.GetValue<FixationDataMode>("FixationDataMode");
            FixationDataPayload payload = new FixationDataPayload { FixationDataMode = fixationDataMode };
            IProperty[] propertyBagProperties = sourceBag
                                                    .GetProperties();
            // The threshold of 1 leaves room for the mode entry. For example, a bag with the mode
            // plus two other entries has length 3, and those two become extra properties.
            if (propertyBagProperties.Length > 1)
            {
                var remaining = propertyBagProperties.Where(prop => prop.Name != "FixationDataMode");
                foreach (var property in remaining)
                {
                    payload.CreateProperty(property.Name, property.Value, property.ValueType, property.Attributes);
                }
            }
            return payload;
        }

        protected override System.Collections.Generic.Dictionary<string, IProperty> EnsureTypeProperties()
        {
            return EnsureFuncProperties().Properties;
        }
        private PropertyCollection<FixationDataPayload> EnsureFuncProperties()
        {
            var propertyBag = new PropertyCollection<FixationDataPayload>() { InteractionObject = this };
            // A new collection is built on each call, and its one entry reads and writes the _mode
            // field directly, so a value set by name is the one FixationDataMode returns.
            propertyBag.Properties = new System.Collections.Generic.Dictionary<string, IProperty> { { "FixationDataMode", new FuncProperty<FixationDataPayload, Tobii.Interaction.Framework.FixationDataMode>("FixationDataMode", payload => payload._mode, (payload, value) => payload._mode = value) { PropertyCollection = propertyBag } } };
            return propertyBag;
        }
    }
}
