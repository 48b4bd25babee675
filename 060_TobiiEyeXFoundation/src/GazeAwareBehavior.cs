/*
 * Describes a gaze-aware behavior: a fixed GazeAware behavior type plus a GazeAwareBehaviorPayload
 * that carries the mode and delay. It can be built from values, with Normal mode and zero delay as
 * defaults. It can also be built from a property bag, where the nested Data bag feeds
 * GazeAwareBehaviorPayload.Create and the other top-level entries become extra properties. The
 * typed Data property and the IBehavior.Data view return the same payload object, and
 * CreateDeepCopy copies that payload through its own CreateDeepCopy rather than sharing it.
 */
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    public class GazeAwareBehavior : InteractionObjectBase, IBehavior, ICopyable<GazeAwareBehavior>
    {
        private GazeAwareBehaviorPayload _payload;

        public static GazeAwareBehavior Create(GazeAwareMode gazeAwareMode = GazeAwareMode.Normal, double delayTime = 0)
        {
            return new GazeAwareBehavior() {_payload = new GazeAwareBehaviorPayload() {GazeAwareMode = gazeAwareMode, DelayTime = delayTime}};
        }

        public static GazeAwareBehavior Create(IPropertyBag sourceBag)
        {
            // A missing or null Data entry is replaced by an empty bag, so a payload is still
            // built, falling back to Normal mode inside GazeAwareBehaviorPayload.Create.
            var dataBag = sourceBag.GetValueLean<IPropertyBag>("Data") ?? new MutablePropertyBag();
            GazeAwareBehavior behavior = new GazeAwareBehavior() { _payload = GazeAwareBehaviorPayload.Create(dataBag) };
            IProperty[] propertyBagProperties = sourceBag
                                                    .GetProperties();
            // Any property other than BehaviorType and Data is copied as extra, whether or not
            // those two are present.
            if (propertyBagProperties.Any(prop => prop.Name != "BehaviorType" && prop.Name != "Data"))
            {
                var remaining = propertyBagProperties.Where(prop => prop.Name != "BehaviorType" && prop.Name != "Data");
                foreach (var property in remaining)
                {
                    behavior.CreateProperty(property.Name, property.Value, property.ValueType, property.Attributes);
                }
            }
            return behavior;
        }

        public BehaviorType BehaviorType { get { return BehaviorType.GazeAware; } }
        IPropertyBag IBehavior.Data { get { return _payload; } }
        public GazeAwareBehaviorPayload Data { get { return _payload; } }

        public GazeAwareBehavior CreateDeepCopy()
        {
            // Because the payload is deep-copied, later changes to the copy's mode or delay do not
            // reach this behavior.
            var copy = new GazeAwareBehavior() { _payload = _payload.CreateDeepCopy() };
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
        private PropertyCollection<GazeAwareBehavior> EnsureFuncProperties()
        {
            var propertyBag = new PropertyCollection<GazeAwareBehavior>() { InteractionObject = this };
            // BehaviorType is exposed as a bag entry whose setter does nothing, so writing it by
            // name leaves the type GazeAware. Data is read and written as the payload object
            // itself.
            propertyBag.Properties = new System.Collections.Generic.Dictionary<string, IProperty> {
                { "BehaviorType", new FuncProperty<GazeAwareBehavior, BehaviorType>("BehaviorType", _ => BehaviorType.GazeAware, (_, __) => {}) { PropertyCollection = propertyBag } }, 
                { "Data", new FuncProperty<GazeAwareBehavior, GazeAwareBehaviorPayload>("Data", behavior => behavior._payload, (behavior, value) => behavior._payload = value) { PropertyCollection = propertyBag } }, 
            };
            return propertyBag;
        }
    }
}
