/*
 * Wraps a PannablePayload as a pannable behavior object, built either from explicit settings or
 * from a property bag whose nested "Data" bag is parsed by PannablePayload.Create. The typed Data
 * property and the IBehavior view both return the same payload instance, while deep copies
 * duplicate it. EnsureFuncProperties exposes the fixed behavior type and the payload under the
 * same two names that Create skips when it copies a bag's leftover entries.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    public class PannableBehavior : InteractionObjectBase, IBehavior, ICopyable<PannableBehavior>, ICopyableObject
    {
        private PannablePayload _payload;

        /// <summary>
        /// The defaults give a payload with every profile and direction allowed and with hands-free
        /// panning off.
        /// </summary>
        public static PannableBehavior Create(PanningProfile profile = PanningProfile.All,
            bool panHandsFree = false,
            PanDirections panDirections = PanDirections.All)
            => new PannableBehavior
            {
                _payload = new PannablePayload {
                    Profile = profile,
                    PanHandsFree = panHandsFree,
                    PanDirectionsAvailable = panDirections
                }
            };

        public static PannableBehavior Create(IPropertyBag sourceBag)
        {
            var dataBag = sourceBag.GetValueLean<IPropertyBag>("Data");
            var behavior = new PannableBehavior {
                _payload = PannablePayload.Create(dataBag)
            };
            var properties = sourceBag.GetProperties();
            // The bag is expected to hold "BehaviorType" and "Data", so with two entries or fewer
            // there is nothing extra to copy and the filter below is skipped.
            if (properties.Length <= 2) return behavior;

            // Every other entry is kept as an extra property, so a bag with BehaviorType, Data and
            // one custom key yields one extra property.
            foreach (var property in properties
                .Where(prop => prop.Name != "BehaviorType" && prop.Name != "Data"))
            {
                behavior.CreateProperty(property.Name, property.Value, property.ValueType, property.Attributes);
            }

            return behavior;
        }

        public BehaviorType BehaviorType { get => BehaviorType.Pannable; }

        IPropertyBag IBehavior.Data { get => _payload; }
        
        public PannablePayload Data { get => _payload; }


        public PannableBehavior CreateDeepCopy()
        {
            var target = new PannableBehavior
            {
                _payload = _payload.CreateDeepCopy(),
            };

            if (ExtraProperties != null)
            {
                // The copy is held in a base-typed local so it can be passed by ref, and the extra
                // properties are copied into that new object.
                var t = (InteractionObjectBase)target;
                CopyExtraProperties(ref t);
            }

            return target;
        }

        public object CreateDeepObjectCopy() => CreateDeepCopy();

        protected override Dictionary<string, IProperty> EnsureTypeProperties() => EnsureFuncProperties().Properties;

        private PropertyCollection<PannableBehavior> EnsureFuncProperties()
        {
            var collection = new PropertyCollection<PannableBehavior>{InteractionObject = this};
            // The collection is built afresh on each call and bound to this instance. BehaviorType
            // ignores writes, while a Data write replaces the payload that both Data views return.
            collection.Properties = new Dictionary<string, IProperty>
            {
                {
                    "BehaviorType",
                    new FuncProperty<PannableBehavior, BehaviorType>(
                        "BehaviorType",
                        _ => BehaviorType.Pannable,
                        (_, __) => { }){PropertyCollection = collection}
                },
                {
                    "Data",
                    new FuncProperty<PannableBehavior, PannablePayload>(
                        "Data",
                        behavior => behavior._payload,
                        (behavior, value) => behavior._payload = value) {PropertyCollection = collection}
                }
            };
            return collection;
        }
    }
}
