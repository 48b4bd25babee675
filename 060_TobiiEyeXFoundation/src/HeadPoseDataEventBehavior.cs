/*
 * Wraps one head pose sample as a behavior of the fixed HeadPoseData type, holding an engine
 * timestamp next to a HeadPoseDataPayload. Create takes the timestamp separately from the head
 * data, so the behavior's timestamp and the payload's own timestamp, taken from the head data, are
 * kept apart. CreateDeepCopy copies the timestamp, deep-copies the payload and passes extra
 * properties to the base class. EnsureTypeProperties exposes BehaviorType, Timestamp and Data as
 * bag entries.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.EyeTracking;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    public class HeadPoseDataEventBehavior : InteractionObjectBase, IBehavior, ICopyable<HeadPoseDataEventBehavior>
    {
        private HeadPoseDataPayload _payload;
        /// <summary>
        /// Engine timestamp set by Create; it is distinct from HeadPoseDataPayload.Timestamp.
        /// </summary>
        private double _timestamp;

        public BehaviorType BehaviorType
        {
            get { return BehaviorType.HeadPoseData; }
        }

        /// <summary>
        /// Read-only in typed form, but the Timestamp bag entry can still overwrite the field.
        /// </summary>
        public double Timestamp
        {
            get { return _timestamp; }
        }

        IPropertyBag IBehavior.Data
        {
            get { return _payload; }
        }

        public HeadPoseDataPayload Data
        {
            get { return _payload; }
        }

        public static HeadPoseDataEventBehavior Create(double engineTimestamp, HeadInfoData headData)
        {
            // The payload constructor takes its own timestamp from headData, not from
            // engineTimestamp.
            return new HeadPoseDataEventBehavior
            {
                _timestamp = engineTimestamp,
                _payload = new HeadPoseDataPayload(headData)
            };
        }

        public HeadPoseDataEventBehavior CreateDeepCopy()
        {
            // The timestamp is a double and is copied by value; the payload gets its own deep
            // copy.
            var result = new HeadPoseDataEventBehavior
            {
                _timestamp = _timestamp,
                _payload = _payload.CreateDeepCopy(),
            };

            if (ExtraProperties != null)
            {
                var tmpResult = (InteractionObjectBase)result;
                CopyExtraProperties(ref tmpResult);
            }

            return result;
        }

        public object CreateDeepObjectCopy()
        {
            return CreateDeepCopy();
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Is private and init is generated.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Is private and init is generated.")]
        protected override Dictionary<string, IProperty> EnsureTypeProperties()
        {
            return EnsureFuncProperties().Properties;
        }

        private PropertyCollection<HeadPoseDataEventBehavior> EnsureFuncProperties()
        {
            var pc = new PropertyCollection<HeadPoseDataEventBehavior>()
            {
                InteractionObject = this
            };

            // BehaviorType is a constant whose setter discards writes. Timestamp and Data read and
            // write the private fields, so they are the only entries that change state.
            pc.Properties = new Dictionary<string, IProperty>
            {

                {
                    "BehaviorType",
                    new FuncProperty<HeadPoseDataEventBehavior, BehaviorType>(
                        "BehaviorType",
                        _ => BehaviorType.HeadPoseData,
                        (_, __) => { }
                    )
                    { PropertyCollection = pc }
                },
                {
                    "Timestamp",
                    new FuncProperty<HeadPoseDataEventBehavior, double>(
                        "Timestamp",
                        behavior => behavior._timestamp,
                        (behavior, value) => { behavior._timestamp = value; }
                    )
                    { PropertyCollection = pc }
                },
                {
                    "Data",
                    new FuncProperty<HeadPoseDataEventBehavior, HeadPoseDataPayload>(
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
