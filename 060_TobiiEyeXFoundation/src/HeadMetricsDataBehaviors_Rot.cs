/*
 * Wraps a low-frequency head rotation sample as a behavior event and exposes its values through
 * properties looked up by name. Create takes the engine timestamp for the event and wraps the
 * sample in a payload whose own timestamp comes from the sample, so the two times can differ. Each
 * class registers its properties in EnsureFuncProperties, and each has a deep copy that also
 * carries over any extra properties. Copying an event also deep-copies its payload, which builds a
 * new rotation sample instead of sharing the old one.
 */
namespace Tobii.EyeX.Foundation
{
    using Tobii.EyeX.Common;
    using Tobii.EyeX.Common.PropertyBag;
    using Tobii.EyeX.EyeTracking;
    using Tobii.EyeX.Framework;
    using Tobii.Interaction.Framework;

    /// <summary>
    /// The behavior type is constant and the setters are private, so values come only from Create,
    /// from a deep copy, or from the property collection setters.
    /// </summary>
    public class LowFreqHeadRotationDataEventBehavior : InteractionObjectBase, IBehavior, ICopyable<LowFreqHeadRotationDataEventBehavior>
    {
        public BehaviorType BehaviorType
        {
            get { return BehaviorType.LowFreqHeadRotationData; }
        }

        public double Timestamp
        {
            get; private set;
        }

        /// <summary>
        /// Explicit implementation: IBehavior callers get the payload itself as the property bag,
        /// the same object that Data returns.
        /// </summary>
        IPropertyBag IBehavior.Data
        {
            get { return this.Data; }
        }

        public LowFreqHeadRotationDataPayload Data
        {
            get; private set;
        }

        /// <summary>
        /// For example, Create(900.0, a sample stamped 880.0) gives the event Timestamp 900.0 and
        /// Data.Timestamp 880.0.
        /// </summary>
        public static LowFreqHeadRotationDataEventBehavior Create(double engineTimestamp, LowFreqHeadRotationInfoData lowFreqHeadRotationData)
        {
            return new LowFreqHeadRotationDataEventBehavior
            {
                Timestamp = engineTimestamp,
                Data = new LowFreqHeadRotationDataPayload(lowFreqHeadRotationData)
            };
        }

        public LowFreqHeadRotationDataEventBehavior CreateDeepCopy()
        {
            var newElement =  new LowFreqHeadRotationDataEventBehavior
            {
                Timestamp = this.Timestamp,
                Data = this.Data.CreateDeepCopy()
            };
            // Extra properties are copied only when present; without them, the copy keeps an empty
            // state there.
            if (this.ExtraProperties != null)
            {
                // The ref parameter needs a variable of exactly the base type, so the new event is
                // assigned to one first.
                InteractionObjectBase interactionObjectCopy = newElement;
                this.CopyExtraProperties(ref interactionObjectCopy);
            }

            return newElement;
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
        /// A new collection and dictionary are built on each call, and every property refers back
        /// to that collection.
        /// </summary>
        private PropertyCollection<LowFreqHeadRotationDataEventBehavior> EnsureFuncProperties()
        {
            var propertyCollection = new PropertyCollection<LowFreqHeadRotationDataEventBehavior>
            {
                InteractionObject = this
            };
            // Writes to BehaviorType through the collection do nothing, because its setter is
            // empty and its getter returns a constant; Timestamp and Data setters assign the
            // private-set properties directly.
            propertyCollection.Properties = new System.Collections.Generic.Dictionary<string, IProperty>
                {
                    { "BehaviorType", new FuncProperty<LowFreqHeadRotationDataEventBehavior, BehaviorType>("BehaviorType", _ => BehaviorType.LowFreqHeadRotationData, (_, __) => { })
                        {
                            PropertyCollection = propertyCollection
                        }
                    },
                    { "Timestamp", new FuncProperty<LowFreqHeadRotationDataEventBehavior, double>("Timestamp", behavior => behavior.Timestamp, (behavior, value) => behavior.Timestamp = value)
                        {
                            PropertyCollection = propertyCollection
                        }
                    },
                    { "Data", new FuncProperty<LowFreqHeadRotationDataEventBehavior, LowFreqHeadRotationDataPayload>("Data", behavior => behavior.Data, (behavior, value) => behavior.Data = value)
                        {
                            PropertyCollection = propertyCollection
                        }
                    }
                };
            return propertyCollection;
        }
    }

    /// <summary>
    /// Holds the head rotation sample and a timestamp copied from it when the payload is
    /// constructed.
    /// </summary>
    public class LowFreqHeadRotationDataPayload : InteractionObjectBase, ICopyable<LowFreqHeadRotationDataPayload>
    {
        public double Timestamp
        {
            get; private set;
        }

        public LowFreqHeadRotationInfoData HeadInfoData
        {
            get; set;
        }

        public LowFreqHeadRotationDataPayload(LowFreqHeadRotationInfoData lowFreqHeadRotationInfoData)
        {
            HeadInfoData = lowFreqHeadRotationInfoData;
            // This is a one-time copy: later writes to Timestamp through the collection leave
            // HeadInfoData.Timestamp as it was.
            this.Timestamp = lowFreqHeadRotationInfoData.Timestamp;
        }

        /// <summary>
        /// The new sample is built from this.Timestamp, so if Timestamp was changed to 950.0 while
        /// the sample still holds 880.0, the copy carries 950.0 in both places.
        /// </summary>
        public LowFreqHeadRotationDataPayload CreateDeepCopy()
        {

            // The sample is rebuilt from this instance's values before it is passed on.
            var newElement = new LowFreqHeadRotationDataPayload(
                    new LowFreqHeadRotationInfoData(this.Timestamp, this.HeadInfoData.HeadRotation, this.HeadInfoData.HasHeadRotation)
                );

            if (this.ExtraProperties != null)
            {
                // The copy is stored as the base type because a ref argument must match the
                // parameter type exactly.
                InteractionObjectBase interactionObjectCopy = newElement;
                this.CopyExtraProperties(ref interactionObjectCopy);
            }

            return newElement;
        }

        public object CreateDeepObjectCopy()
        {
            return CreateDeepCopy();
        }

        protected override System.Collections.Generic.Dictionary<string, IProperty> EnsureTypeProperties()
        {
            return this.EnsureFuncProperties().Properties;
        }
        private PropertyCollection<LowFreqHeadRotationDataPayload> EnsureFuncProperties()
        {
            var propertyCollection = new PropertyCollection<LowFreqHeadRotationDataPayload>
            {
                InteractionObject = this
            };
            // Only Timestamp can be written; HasHeadRotation and HeadRotation are read from
            // HeadInfoData with empty setters, and HeadRotation is converted to a property bag on
            // every read.
            propertyCollection.Properties = new System.Collections.Generic.Dictionary<string, IProperty>
                {
                    { "Timestamp", new FuncProperty<LowFreqHeadRotationDataPayload, double>("Timestamp", payload => payload.Timestamp, (payload, value) => payload.Timestamp = value)
                        {
                            PropertyCollection = propertyCollection
                        }
                    },
                    { "HasHeadRotation", new FuncProperty<LowFreqHeadRotationDataPayload, bool>("HasHeadRotation", payload => payload.HeadInfoData.HasHeadRotation, (payload, value) => { })
                        {
                            PropertyCollection = propertyCollection
                        }
                    },
                    { "HeadRotation", new FuncProperty<LowFreqHeadRotationDataPayload, IPropertyBag>("HeadRotation", payload => payload.HeadInfoData.HeadRotation.ConvertToPropertyBag(), (payload, value) => { })
                        {
                            PropertyCollection = propertyCollection
                        }
                    }
                };
            return propertyCollection;
            }
    }
}
