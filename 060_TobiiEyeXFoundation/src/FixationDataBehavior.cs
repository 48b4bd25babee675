/*
 * Represents fixation data as a behavior whose only content is a FixationDataPayload, with the
 * behavior type fixed to Fixation. It can be made from a mode or rebuilt from a property bag. When
 * rebuilt from a bag, the Data entry becomes the payload and every other entry except BehaviorType
 * is kept as an extra property. The bag view, the typed Data property and the explicit
 * IBehavior.Data all hand out the same payload object, and deep copies duplicate both the payload
 * and any extra properties.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    public class FixationDataBehavior : InteractionObjectBase, IBehavior, ICopyable<FixationDataBehavior>
    {
        private FixationDataPayload _payload;

        public static FixationDataBehavior Create(FixationDataMode mode)
        {
            var behavior = new FixationDataBehavior();
            behavior._payload = new FixationDataPayload
            {
                FixationDataMode = mode
            };
            return behavior;
        }

        public static FixationDataBehavior Create(IPropertyBag sourceBag)
        {
            // The source bag's Data entry is read as a nested bag and passed to
            // FixationDataPayload.Create. The bag's own BehaviorType value is never read, since
            // this type always reports Fixation.
            var payloadData = sourceBag.GetValueLean<IPropertyBag>("Data");
            var behavior = new FixationDataBehavior
            {
                _payload=FixationDataPayload.Create(payloadData)
            };

            var properties = sourceBag.GetProperties();
            // The length check skips the filter when the bag holds only the two known entries. For
            // a bag with BehaviorType, Data and one more entry, only that third entry is
            // recreated, keeping its name, value, type and attributes.
            if (properties.Length > 2) // BehaviorType, Data - any other properties we should copy.
            {
                foreach (var property in properties
                    .Where(prop => prop.Name != "BehaviorType" && prop.Name != "Data"))
                {
                    behavior.CreateProperty(property.Name, property.Value, property.ValueType, property.Attributes);
                }
            }
            return behavior;
        }

        public BehaviorType BehaviorType => BehaviorType.Fixation;
        /// <summary>
        /// Both Data members return the same payload instance: one typed as IPropertyBag for
        /// IBehavior callers, the other with the concrete type.
        /// </summary>
        IPropertyBag IBehavior.Data => _payload;
        public FixationDataPayload Data => _payload;

        public FixationDataBehavior CreateDeepCopy()
        {
            // The payload is duplicated through its own CreateDeepCopy, so the copy and the
            // original do not share a payload object.
            var other = new FixationDataBehavior {_payload = _payload.CreateDeepCopy()};
            if (ExtraProperties != null)
            {
                var copy = (InteractionObjectBase) other;
                CopyExtraProperties(ref copy);
            }
            return other;
        }

        public object CreateDeepObjectCopy()
        {
            return CreateDeepCopy();
        }

        protected override Dictionary<string, IProperty> EnsureTypeProperties()
        {
            return EnsureFuncProperties().Properties;
        }

        private PropertyCollection<FixationDataBehavior> EnsureFuncProperties()
        {
            var propertyCollection = new PropertyCollection<FixationDataBehavior> {InteractionObject = this};
            // BehaviorType has a do-nothing setter, so writing it through the bag leaves the value
            // at Fixation. Data can be written and replaces the whole payload object.
            propertyCollection.Properties = new Dictionary<string, IProperty>
            {
                {
                    "BehaviorType",
                    new FuncProperty<FixationDataBehavior, BehaviorType>(
                        "BehaviorType",
                        _ => BehaviorType.Fixation,
                        (_, __) => { })
                    {
                        PropertyCollection = propertyCollection
                    }
                },
                {
                    "Data",
                    new FuncProperty<FixationDataBehavior, FixationDataPayload>(
                        "Data",
                        (behavior) => (behavior._payload),
                        (behavior, value) => behavior._payload = value)
                    {
                        PropertyCollection = propertyCollection
                    }
                },
            };
            return propertyCollection;
        }
    }
}
