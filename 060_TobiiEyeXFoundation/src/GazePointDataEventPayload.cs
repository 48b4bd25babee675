/*
 * Holds one gaze point sample's mode, timestamp and two-component point. Besides the typed
 * properties, EnsureFuncProperties exposes these values by name, splitting the point into separate
 * X and Y entries and naming the mode entry GazePointDataMode rather than Mode. CreateDeepCopy
 * builds a new payload from the three values and passes any extra properties to the base copy
 * routine.
 */
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    public class GazePointDataEventPayload : InteractionObjectBase, ICopyable<GazePointDataEventPayload>
    {
        protected GazePointDataMode _mode;
        private Vector2 _gazePoint;

        public double Timestamp { get; set; }

        public Vector2 GazePoint
        {
            get { return _gazePoint; }
            set { _gazePoint = value; }
        }

        public GazePointDataMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public GazePointDataEventPayload CreateDeepCopy()
        {
            // Timestamp goes through its auto-property, while mode and point are set by field.
            var copy = new GazePointDataEventPayload { _mode = _mode, Timestamp = Timestamp, _gazePoint = _gazePoint};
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
        private PropertyCollection<GazePointDataEventPayload> EnsureFuncProperties()
        {
            var propertyBag = new PropertyCollection<GazePointDataEventPayload>() { InteractionObject = this };
            // The X and Y setters write through the _gazePoint field rather than the GazePoint
            // property. Each one updates a single component of the stored point and leaves the
            // other as it was.
            propertyBag.Properties = new System.Collections.Generic.Dictionary<string, IProperty> 
            { 
                { "GazePointDataMode", new FuncProperty<GazePointDataEventPayload, Tobii.Interaction.Framework.GazePointDataMode>("GazePointDataMode", payload => payload._mode, (payload, value) => payload._mode = value) { PropertyCollection = propertyBag } }, 
                { "Timestamp", new FuncProperty<GazePointDataEventPayload, double>("Timestamp", payload => payload.Timestamp, (payload, value) => payload.Timestamp = value) { PropertyCollection = propertyBag } }, 
                { "X", new FuncProperty<GazePointDataEventPayload, double>("X", payload => payload._gazePoint.X, (payload, value) => payload._gazePoint.X = value) { PropertyCollection = propertyBag } }, 
                { "Y", new FuncProperty<GazePointDataEventPayload, double>("Y", payload => payload._gazePoint.Y, (payload, value) => payload._gazePoint.Y = value) { PropertyCollection = propertyBag } }, 
            };
            return propertyBag;
        }
    }
}
