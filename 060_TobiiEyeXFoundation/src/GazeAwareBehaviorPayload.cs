/*
 * Carries the settings of a gaze-aware behavior: a GazeAwareMode and a delay time, both stored in
 * protected fields and exposed as typed properties and as named bag entries. Create reads those
 * two entries from a bag, using Normal when the mode is absent, and copies any other entries as
 * extra properties. CreateDeepCopy builds a new payload with the same two values and hands any
 * extra properties to the base's copy routine.
 */
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    public class GazeAwareBehaviorPayload : InteractionObjectBase, ICopyable<GazeAwareBehaviorPayload>
    {
        protected GazeAwareMode _gazeAwareMode;
        protected double _delayTime;

        public GazeAwareMode GazeAwareMode
        {
            get { return _gazeAwareMode; }
            set { _gazeAwareMode = value; }
        }

        public double DelayTime
        {
            get { return _delayTime; }
            set { _delayTime = value; }
        }

        public static GazeAwareBehaviorPayload Create(IPropertyBag sourceBag)
        {
            GazeAwareMode mode;
            bool hasMode = sourceBag.TryGetValue("GazeAwareMode", out mode);
            if (!hasMode)
            {
                mode = GazeAwareMode.Normal;
            }
            double delay = 0;
            // Unlike the mode, no fallback is applied here. delay holds whatever TryGetValue
            // writes to its out argument, and hasDelayTime only feeds the threshold below.
            bool hasDelayTime = sourceBag.TryGetValue("DelayTime", out delay);

            GazeAwareBehaviorPayload behavior = new GazeAwareBehaviorPayload {GazeAwareMode = mode, DelayTime = delay};
            IProperty[] propertyBagProperties = sourceBag
                                                    .GetProperties();
            // The threshold counts the known properties found in the bag: GazeAwareMode and
            // DelayTime each add one when present.
            if (propertyBagProperties.Length > (hasMode ? 1 : 0) + (hasDelayTime ? 1 : 0))
            {
                // For a bag holding GazeAwareMode, DelayTime and Tag, the threshold is 2 and the
                // length 3, so only Tag is copied. A bag holding just Tag has threshold 0, and Tag
                // is copied too.
                var remaining = propertyBagProperties.Where(prop => prop.Name != "GazeAwareMode" && prop.Name != "DelayTime");
                foreach (var property in remaining)
                {
                    behavior.CreateProperty(property.Name, property.Value, property.ValueType, property.Attributes);
                }
            }
            return behavior;
        }

        public GazeAwareBehaviorPayload CreateDeepCopy()
        {
            var copy = new GazeAwareBehaviorPayload {_gazeAwareMode = _gazeAwareMode, _delayTime = _delayTime};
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
        private PropertyCollection<GazeAwareBehaviorPayload> EnsureFuncProperties()
        {
            var propertyBag = new PropertyCollection<GazeAwareBehaviorPayload>() { InteractionObject = this };
            // The getters and setters go straight to the fields, so a value written by name is the
            // same one the GazeAwareMode and DelayTime properties return.
            propertyBag.Properties = new System.Collections.Generic.Dictionary<string, IProperty> { 
                { "GazeAwareMode", new FuncProperty<GazeAwareBehaviorPayload, Tobii.Interaction.Framework.GazeAwareMode>("GazeAwareMode", payload => payload._gazeAwareMode, (payload, value) => payload._gazeAwareMode = value) { PropertyCollection = propertyBag } }, 
                { "DelayTime", new FuncProperty<GazeAwareBehaviorPayload, double>("DelayTime", payload => payload._delayTime, (payload, value) => payload._delayTime = value) { PropertyCollection = propertyBag } }, 
            };
            return propertyBag;
        }
    }
}
