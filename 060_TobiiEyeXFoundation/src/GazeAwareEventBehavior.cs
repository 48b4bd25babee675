/*
 * Represents one gaze-aware event: the time it occurred and a GazeAwareEventPayload saying whether
 * gaze is present. Create sets both. The timestamp has no public setter, but the Timestamp bag
 * entry built in EnsureFuncProperties can still overwrite it by name. It reports the same
 * GazeAware behavior type as GazeAwareBehavior. CreateDeepCopy duplicates the timestamp and
 * deep-copies the payload, so the copy does not share it.
 */
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    public class GazeAwareEventBehavior : InteractionObjectBase, IBehavior, ICopyable<GazeAwareEventBehavior>
    {
        private GazeAwareEventPayload _payload;
        private double _timestamp;

        public BehaviorType BehaviorType { get { return BehaviorType.GazeAware; } }
        public double Timestamp { get { return _timestamp; } }

        IPropertyBag IBehavior.Data { get { return _payload; } }
        public GazeAwareEventPayload Data { get { return _payload; } }

        public static GazeAwareEventBehavior Create(double timestamp, bool hasGaze)
        {
            return new GazeAwareEventBehavior() {
                _timestamp = timestamp, 
                _payload = new GazeAwareEventPayload() { HasGaze = hasGaze }
            };
        }

        public GazeAwareEventBehavior CreateDeepCopy()
        {
            // _payload must be non-null here, because its CreateDeepCopy is called directly; an
            // instance made by Create always has one.
            var copy = new GazeAwareEventBehavior() {_timestamp = _timestamp, _payload = _payload.CreateDeepCopy()};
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
        private PropertyCollection<GazeAwareEventBehavior> EnsureFuncProperties()
        {
            var propertyBag = new PropertyCollection<GazeAwareEventBehavior>() { InteractionObject = this };
            // The BehaviorType entry ignores writes, keeping the type GazeAware, while Timestamp
            // and Data write straight to the private fields.
            propertyBag.Properties = new System.Collections.Generic.Dictionary<string, IProperty> 
            { 
                { "BehaviorType",   new FuncProperty<GazeAwareEventBehavior, BehaviorType>("BehaviorType",     behavior => BehaviorType.GazeAware,    (behavior, value) => {})             { PropertyCollection = propertyBag } }, 
                { "Timestamp",      new FuncProperty<GazeAwareEventBehavior, double>("Timestamp",               behavior => behavior._timestamp,            (behavior, value) => behavior._timestamp = value) { PropertyCollection = propertyBag } }, 
                { "Data",           new FuncProperty<GazeAwareEventBehavior, GazeAwareEventPayload>("Data",     behavior => behavior._payload,              (behavior, value) => behavior._payload = value) { PropertyCollection = propertyBag } }, 
            };
            return propertyBag;
        }
    }
}
