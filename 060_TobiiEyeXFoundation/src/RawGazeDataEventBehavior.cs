/*
 * Wraps one raw gaze sample as a behavior object. Create pairs an engine timestamp with a
 * RawGazeDataPayload built from the eye data. The behavior keeps its own timestamp apart from the
 * payload's, which comes from the eye data itself. Deep copies duplicate both, and the property
 * collection exposes the fixed behavior type, the timestamp and the payload.
 */
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.EyeTracking;
using Tobii.Interaction.Framework;
using Tobii.EyeX.Framework;
using System.Collections.Generic;

namespace Tobii.EyeX.Foundation
{
    public class RawGazeDataEventBehavior : InteractionObjectBase, IBehavior, ICopyable<RawGazeDataEventBehavior>, ICopyableObject
    {
        private RawGazeDataPayload _payload;
        /// <summary>
        /// Read-only through the Timestamp property, but writable through the property collection's
        /// Timestamp entry.
        /// </summary>
        private double _timestamp;

        public static RawGazeDataEventBehavior Create(double engineTimestamp, EyeInfoData rawData)
        {
            return new RawGazeDataEventBehavior {
                _timestamp = engineTimestamp,
                _payload = new RawGazeDataPayload(rawData),
            };
        }

        public BehaviorType BehaviorType { get => BehaviorType.RawGazeData; }

        /// <summary>
        /// This is the engine timestamp given to Create, not the timestamp inside the payload.
        /// </summary>
        public double Timestamp { get => _timestamp; }

        /// <summary>
        /// The IBehavior view returns the same payload instance as the typed Data property.
        /// </summary>
        IPropertyBag IBehavior.Data { get => _payload; }
        
        public RawGazeDataPayload Data { get => _payload; }

        public RawGazeDataEventBehavior CreateDeepCopy()
        {
            // The payload is copied deeply, so the copy gets its own eye data objects rather than
            // sharing this instance's.
            var target = new RawGazeDataEventBehavior
            {
                _timestamp = _timestamp,
                _payload = _payload.CreateDeepCopy(),
            };

            if (ExtraProperties != null)
            {
                var t = (InteractionObjectBase)target;
                CopyExtraProperties(ref t);
            }

            return target;
        }

        public object CreateDeepObjectCopy() => CreateDeepCopy();

        protected override Dictionary<string, IProperty> EnsureTypeProperties() => EnsureFuncProperties().Properties;

        private PropertyCollection<RawGazeDataEventBehavior> EnsureFuncProperties()
        {
            var collection = new PropertyCollection<RawGazeDataEventBehavior>{InteractionObject = this};
            // BehaviorType ignores writes. Writes to Timestamp and Data replace the fields that
            // the typed getters read.
            collection.Properties = new Dictionary<string, IProperty>
            {
                {
                    "BehaviorType",
                    new FuncProperty<RawGazeDataEventBehavior, BehaviorType>(
                        "BehaviorType",
                        _ => BehaviorType.RawGazeData,
                        (_, __) => { }){PropertyCollection = collection}
                },
                {
                    "Timestamp",
                    new FuncProperty<RawGazeDataEventBehavior, double>(
                        "Timestamp",
                        behavior => behavior._timestamp,
                        (behavior, value) => behavior._timestamp = value) {PropertyCollection = collection}
                },
                {
                    "Data",
                    new FuncProperty<RawGazeDataEventBehavior, RawGazeDataPayload>(
                        "Data",
                        behavior => behavior._payload,
                        (behavior, value) => behavior._payload = value) {PropertyCollection = collection}
                }
            };
            return collection;
        }
    }
}
