/*
 * Wraps a low-frequency head position sample as a behavior event and exposes its values through
 * name-keyed properties. Create puts the engine timestamp on the event and wraps the sample in a
 * payload that keeps the sample's own timestamp, so event and payload can carry different times.
 * Both classes register their properties in EnsureFuncProperties and offer deep copies that also
 * carry over any extra properties. The event's CreateDeepCopy calls the payload's CreateDeepCopy,
 * so a copied event gets its own payload and a rebuilt sample instead of sharing them.
 */
namespace Tobii.EyeX.Foundation
{
    using Tobii.EyeX.Common;
    using Tobii.EyeX.Common.PropertyBag;
    using Tobii.EyeX.EyeTracking;
    using Tobii.EyeX.Framework;
    using Tobii.Interaction.Framework;

    /// <summary>
    /// The behavior type is fixed and both settable properties have private setters, so outside
    /// code can only set values through Create or through the property collection built below.
    /// </summary>
    public class LowFreqHeadPositionDataEventBehavior : InteractionObjectBase, IBehavior, ICopyable<LowFreqHeadPositionDataEventBehavior>
    {
        public BehaviorType BehaviorType
        {
            get { return BehaviorType.LowFreqHeadPositionData; }
        }

        public double Timestamp
        {
            get; private set;
        }

        /// <summary>
        /// The explicit interface member hands out the payload as the behavior's property bag, so
        /// IBehavior callers and Data callers get the same object.
        /// </summary>
        IPropertyBag IBehavior.Data
        {
            get { return this.Data; }
        }

        public LowFreqHeadPositionDataPayload Data
        {
            get; private set;
        }

        /// <summary>
        /// For example, Create(500.0, a sample stamped 480.0) yields Timestamp 500.0 on the event
        /// and 480.0 on Data.Timestamp.
        /// </summary>
        public static LowFreqHeadPositionDataEventBehavior Create(double engineTimestamp, LowFreqHeadPositionInfoData lowFreqHeadPositionData)
        {
            return new LowFreqHeadPositionDataEventBehavior
            {
                Timestamp = engineTimestamp,
                Data = new LowFreqHeadPositionDataPayload(lowFreqHeadPositionData)
            };
        }

        public LowFreqHeadPositionDataEventBehavior CreateDeepCopy()
        {
            var newElement =  new LowFreqHeadPositionDataEventBehavior
            {
                Timestamp = this.Timestamp,
                Data = this.Data.CreateDeepCopy()
            };
            // Extra properties are copied only when this instance has some; when the collection is
            // null, the copy has none.
            if (this.ExtraProperties != null)
            {
                // A ref argument must have exactly the parameter's type, so the new event is first
                // held in a variable of the base type.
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
        /// Builds a new collection and dictionary on every call, and each property is pointed back
        /// at that same collection.
        /// </summary>
        private PropertyCollection<LowFreqHeadPositionDataEventBehavior> EnsureFuncProperties()
        {
            var propertyCollection = new PropertyCollection<LowFreqHeadPositionDataEventBehavior>
            {
                InteractionObject = this
            };
            // The BehaviorType entry returns a constant and its setter does nothing, so writing it
            // through the collection has no effect; Timestamp and Data write straight into the
            // private-set properties.
            propertyCollection.Properties = new System.Collections.Generic.Dictionary<string, IProperty>
                {
                    { "BehaviorType", new FuncProperty<LowFreqHeadPositionDataEventBehavior, BehaviorType>("BehaviorType", _ => BehaviorType.LowFreqHeadPositionData, (_, __) => { })
                        {
                            PropertyCollection = propertyCollection
                        }
                    },
                    { "Timestamp", new FuncProperty<LowFreqHeadPositionDataEventBehavior, double>("Timestamp", behavior => behavior.Timestamp, (behavior, value) => behavior.Timestamp = value)
                        {
                            PropertyCollection = propertyCollection
                        }
                    },
                    { "Data", new FuncProperty<LowFreqHeadPositionDataEventBehavior, LowFreqHeadPositionDataPayload>("Data", behavior => behavior.Data, (behavior, value) => behavior.Data = value)
                        {
                            PropertyCollection = propertyCollection
                        }
                    }
                };
            return propertyCollection;
        }
    }

    /// <summary>
    /// Holds the head position sample together with a timestamp that is copied from the sample
    /// once, at construction.
    /// </summary>
    public class LowFreqHeadPositionDataPayload : InteractionObjectBase, ICopyable<LowFreqHeadPositionDataPayload>
    {
        public double Timestamp
        {
            get; private set;
        }

        public LowFreqHeadPositionInfoData HeadInfoData
        {
            get; set;
        }

        public LowFreqHeadPositionDataPayload(LowFreqHeadPositionInfoData lowFreqHeadPositionInfoData)
        {
            HeadInfoData = lowFreqHeadPositionInfoData;
            // After this point, changing Timestamp through the property collection does not change
            // HeadInfoData.Timestamp, so the two values can differ.
            this.Timestamp = lowFreqHeadPositionInfoData.Timestamp;
        }

        /// <summary>
        /// The rebuilt sample takes this.Timestamp rather than the sample's own timestamp: if
        /// Timestamp was set to 600.0 through the collection while HeadInfoData still holds 480.0,
        /// both the copy's sample and its Timestamp become 600.0.
        /// </summary>
        public LowFreqHeadPositionDataPayload CreateDeepCopy()
        {

            // The sample is rebuilt from this instance's values before it is passed on.
            var newElement = new LowFreqHeadPositionDataPayload(
                    new LowFreqHeadPositionInfoData(this.Timestamp, this.HeadInfoData.HeadPosition, this.HeadInfoData.HasHeadPosition)
                );

            if (this.ExtraProperties != null)
            {
                // The copy is held as the base type because the ref parameter needs that exact
                // type.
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
        private PropertyCollection<LowFreqHeadPositionDataPayload> EnsureFuncProperties()
        {
            var propertyCollection = new PropertyCollection<LowFreqHeadPositionDataPayload>
            {
                InteractionObject = this
            };
            // Timestamp is the only entry that can be written; HasHeadPosition and HeadPosition
            // read through HeadInfoData and ignore writes, and HeadPosition is converted to a
            // property bag on every read.
            propertyCollection.Properties = new System.Collections.Generic.Dictionary<string, IProperty>
                {
                    { "Timestamp", new FuncProperty<LowFreqHeadPositionDataPayload, double>("Timestamp", payload => payload.Timestamp, (payload, value) => payload.Timestamp = value)
                        {
                            PropertyCollection = propertyCollection
                        }
                    },
                    { "HasHeadPosition", new FuncProperty<LowFreqHeadPositionDataPayload, bool>("HasHeadPosition", payload => payload.HeadInfoData.HasHeadPosition, (payload, value) => { })
                        {
                            PropertyCollection = propertyCollection
                        }
                    },
                    { "HeadPosition", new FuncProperty<LowFreqHeadPositionDataPayload, IPropertyBag>("HeadPosition", payload => payload.HeadInfoData.HeadPosition.ConvertToPropertyBag(), (payload, value) => { })
                        {
                            PropertyCollection = propertyCollection
                        }
                    }
                };
            return propertyCollection;
            }
    }
}
