/*
 * Wraps one gaze point sample as a GazePointData behavior: an outer timestamp plus a
 * GazePointDataEventPayload carrying the mode, a payload timestamp and the point. Create chooses
 * the payload's timestamp from the mode. ConvertToClientCoordinates rewrites the point into pixel
 * space at most once and records that in _wasConverted. Because Data returns the payload object
 * itself, callers see the converted point through it after the call.
 */
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    public class GazePointDataEventBehavior : InteractionObjectBase, IBehavior, IClientSpaceConvertable, ICopyable<GazePointDataEventBehavior>
    {
        private GazePointDataEventPayload _payload;
        bool _wasConverted;
        private double _timestamp;

        public static GazePointDataEventBehavior Create(GazePointDataMode mode, TimestampedVector2Package timestampedVector2Package)
        {
            // Unfiltered mode takes the inner sample's timestamp and any other mode takes the
            // outer package's, while the behavior's own timestamp is the outer one either way. For
            // example, an outer 100 with an inner 95 gives payload 95 and behavior 100 when
            // Unfiltered, and 100 for both otherwise.
            double fixationTimestamp = mode == GazePointDataMode.Unfiltered ? timestampedVector2Package.Data.Timestamp : timestampedVector2Package.Timestamp;
            return new GazePointDataEventBehavior() { _timestamp = timestampedVector2Package.Timestamp, _payload = new GazePointDataEventPayload() { Mode = mode, Timestamp = fixationTimestamp, GazePoint = timestampedVector2Package.Data.Data } };
        }

        public BehaviorType BehaviorType { get { return BehaviorType.GazePointData; } }
        public double Timestamp { get { return _timestamp; } }
        IPropertyBag IBehavior.Data { get { return _payload; } }

        public void ConvertToClientCoordinates(Common.ISpaceChanger spaceChanger)
        {
            // A second call returns here, so a point already in pixels is not passed through
            // ToPixelSpace again.
            if (_wasConverted)
            {
                return;
            }

            Data.GazePoint = spaceChanger.ToPixelSpace(Data.GazePoint);
            _wasConverted = true;
        }

        public GazePointDataEventPayload Data { get { return _payload; } }

        public GazePointDataEventBehavior CreateDeepCopy()
        {
            // _wasConverted is copied, so a copy of a point already in pixels is not converted again.
            var copy = new GazePointDataEventBehavior() { _timestamp = _timestamp, _payload = _payload.CreateDeepCopy(), _wasConverted = _wasConverted };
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
        private PropertyCollection<GazePointDataEventBehavior> EnsureFuncProperties()
        {
            var propertyBag = new PropertyCollection<GazePointDataEventBehavior>() { InteractionObject = this };
            // Only BehaviorType, Timestamp and Data are named here. The point itself is reached by
            // name through the payload's own X and Y entries.
            propertyBag.Properties = new System.Collections.Generic.Dictionary<string, IProperty> 
            { 
                { "BehaviorType",   new FuncProperty<GazePointDataEventBehavior, BehaviorType>("BehaviorType",         _ => BehaviorType.GazePointData,       (_, __) => { })             { PropertyCollection = propertyBag } }, 
                { "Timestamp",      new FuncProperty<GazePointDataEventBehavior, double>("Timestamp",                   behavior => behavior._timestamp,            (behavior, value) => behavior._timestamp = value) { PropertyCollection = propertyBag } }, 
                { "Data",           new FuncProperty<GazePointDataEventBehavior, GazePointDataEventPayload>("Data",     behavior => behavior._payload,              (behavior, value) => behavior._payload = value) { PropertyCollection = propertyBag } }, 
            };
            return propertyBag;
        }
    }
}
