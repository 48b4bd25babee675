/*
 * Represents an interaction behavior as a behavior type plus a property-bag payload, and converts
 * between that typed form and a generic property bag. Create(IPropertyBag) reads the two known
 * keys into the fields and keeps every other key as an extra property on the base object.
 * EnsureTypeProperties exposes the same two fields back as named bag entries through getter and
 * setter lambdas. CreateDeepCopy rebuilds the type and payload, then hands the extra properties to
 * the base class.
 */
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    public class Behavior : InteractionObjectBase, IBehavior, ICopyable<Behavior>
    {
        private IPropertyBag _payload;
        private BehaviorType _behaviorType;

        protected Behavior(BehaviorType behaviorType)
        {
            _behaviorType = behaviorType;
        }

        protected Behavior()
        {
        }

        public static Behavior Create(BehaviorType behaviorType)
        {
            return new Behavior(behaviorType);
        }

        public static Behavior Create(IPropertyBag sourceBag)
        {
            // A missing Data key falls back to a new empty MutablePropertyBag rather than to null.
            var bt = sourceBag.GetValue<BehaviorType>("BehaviorType");            
            var data = sourceBag.GetValueOrFallback<IPropertyBag>("Data", new MutablePropertyBag());
            
            var self = new Behavior(bt)
            {                
                _payload = data
            };

            var allProps = sourceBag.GetProperties();

            // The length test only decides whether the loop can run; the Where below is what keeps
            // BehaviorType and Data from being stored a second time as extras. For a bag with
            // BehaviorType, Data and Priority, only Priority is added.
            if (allProps.Length > 1)
            {
                var extraProperties = allProps.Where(prop => prop.Name != "BehaviorType" && prop.Name != "Data");

                foreach (var extraProperty in extraProperties)
                {
                    self.CreateProperty(extraProperty.Name, extraProperty.Value, extraProperty.ValueType, extraProperty.Attributes);
                }
            }

            return self;
        }

        public BehaviorType BehaviorType
        {
            get { return _behaviorType; }
            set { _behaviorType = value; }
        }

        /// <summary>
        /// The interface view is read-only; the public property below reads and writes the same
        /// field.
        /// </summary>
        IPropertyBag IBehavior.Data
        {
            get { return _payload; }
        }

        public IPropertyBag Data
        {
            get { return _payload; }
            set { _payload = value; }
        }

        /// <summary>
        /// Data is copied through the bag's CreateDeepCopy. A behavior from Create(BehaviorType)
        /// has no data yet, and its copy has none either.
        /// </summary>
        public Behavior CreateDeepCopy()
        {            
            var result = new Behavior(_behaviorType)
            {
                _payload = _payload != null ? _payload.CreateDeepCopy() : null
            };

            if (ExtraProperties != null)
            {
                // A ref argument must match the parameter type exactly, so the copy is passed
                // through a local typed as the base class.
                var tmpResult = (InteractionObjectBase)result;
                CopyExtraProperties(ref tmpResult);
            }

            return result;
        }

        public object CreateDeepObjectCopy()
        {
            return CreateDeepCopy();
        }

        protected override System.Collections.Generic.Dictionary<string, IProperty> EnsureTypeProperties()
        {
            return EnsureFuncProperties().Properties;
        }

        /// <summary>
        /// Builds a new collection on each call. Its lambdas take the behavior as an argument and
        /// touch the private fields directly, so bag reads and writes stay in step with the typed
        /// properties.
        /// </summary>
        private PropertyCollection<Behavior> EnsureFuncProperties()
        {
            var pc = new PropertyCollection<Behavior>
            {
                InteractionObject = this
            };

            pc.Properties = new System.Collections.Generic.Dictionary<string, IProperty>
            {

                {
                    "BehaviorType",
                    new FuncProperty<Behavior, BehaviorType>(
                        "BehaviorType",
                        behavior => behavior._behaviorType,
                        (behavior, value) => { behavior._behaviorType = value; }
                    )
                    { PropertyCollection = pc }
                },
                {
                    "Data",
                    new FuncProperty<Behavior, IPropertyBag>(
                        "Data",
                        behavior => behavior._payload,
                        (behavior, value) => { behavior._payload = value; }
                    )
                    { PropertyCollection = pc }
                }
            };
            return pc;
        }
    }
}
