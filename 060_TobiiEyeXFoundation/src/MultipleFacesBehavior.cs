/*
 * Wraps a sample holding two face positions as a behavior event and exposes its values through
 * properties looked up by name. Create stores the engine timestamp on the event and wraps the
 * sample in a payload whose timestamp comes from the sample, so the event and payload times can
 * differ. Unlike the head behaviors, both classes keep their state in private fields, which the
 * property collection getters and setters read and write directly. Deep-copying an event also
 * deep-copies its payload, and extra properties are carried over when present.
 */
namespace Tobii.EyeX.Foundation
{
    using Common;
    using Common.PropertyBag;
    using EyeTracking;
    using Framework;
    using Tobii.Interaction.Framework;

    public class MultipleFacesDataEventBehavior : InteractionObjectBase, IBehavior, ICopyable<MultipleFacesDataEventBehavior>
    {
        /// <summary>
        /// These fields are assigned only by Create, CreateDeepCopy and the property collection
        /// setters; the public Timestamp and Data have getters only.
        /// </summary>
        private MultipleFacesDataPayload _payload;
        private double _timestamp;

        public BehaviorType BehaviorType
        {
            get { return BehaviorType.MultipleFacesData; }
        }

        public double Timestamp
        {
            get { return _timestamp; }
        }

        /// <summary>
        /// The explicit interface member returns the same payload object as Data, serving as the
        /// behavior's property bag.
        /// </summary>
        IPropertyBag IBehavior.Data
        {
            get { return _payload; }
        }

        public MultipleFacesDataPayload Data
        {
            get { return _payload; }
        }

        /// <summary>
        /// The object initializer can set private fields because it runs inside the class. For
        /// example, Create(1200.0, a sample stamped 1180.0) gives Timestamp 1200.0 and
        /// Data.Timestamp 1180.0.
        /// </summary>
        public static MultipleFacesDataEventBehavior Create(double engineTimestamp, MultipleFacesInfoData multipleFacesData)
        {
            return new MultipleFacesDataEventBehavior
            {
                _timestamp = engineTimestamp,
                _payload = new MultipleFacesDataPayload(multipleFacesData)
            };
        }

        public MultipleFacesDataEventBehavior CreateDeepCopy()
        {
            var newElement =  new MultipleFacesDataEventBehavior
            {
                _timestamp = this._timestamp,
                _payload = this._payload.CreateDeepCopy()
            };
            // Extra properties are copied only if this event has some.
            if (this.ExtraProperties != null)
            {
                // A ref argument must have exactly the parameter's type, so the new event is held
                // in a variable of the base type.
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
        /// Builds a new collection on every call; each property points back to it, and the keys
        /// match the names passed to each FuncProperty.
        /// </summary>
        private PropertyCollection<MultipleFacesDataEventBehavior> EnsureFuncProperties()
        {
            var propertyCollection = new PropertyCollection<MultipleFacesDataEventBehavior>
            {
                InteractionObject = this
            };
            // The BehaviorType setter does nothing and its getter returns a constant; the
            // Timestamp and Data setters write the backing fields directly, bypassing the
            // getter-only public properties.
            propertyCollection.Properties = new System.Collections.Generic.Dictionary<string, IProperty>
                {
                    { "BehaviorType", new FuncProperty<MultipleFacesDataEventBehavior, BehaviorType>("BehaviorType", _ => BehaviorType.MultipleFacesData, (_, __) => { })
                        {
                            PropertyCollection = propertyCollection
                        }
                    },
                    { "Timestamp", new FuncProperty<MultipleFacesDataEventBehavior, double>("Timestamp", behavior => behavior._timestamp, (behavior, value) => behavior._timestamp = value)
                        {
                            PropertyCollection = propertyCollection
                        }
                    },
                    { "Data", new FuncProperty<MultipleFacesDataEventBehavior, MultipleFacesDataPayload>("Data", behavior => behavior._payload, (behavior, value) => behavior._payload = value)
                        {
                            PropertyCollection = propertyCollection
                        }
                    }
                };
            return propertyCollection;
        }
    }

    /// <summary>
    /// Holds the two-face sample and a timestamp copied from it at construction, each in a private
    /// field.
    /// </summary>
    public class MultipleFacesDataPayload : InteractionObjectBase, ICopyable<MultipleFacesDataPayload>
    {
        private double _timestamp;

        private MultipleFacesInfoData _multipleFacesInfoData;

        /// <summary>
        /// Unlike Timestamp, this has a public setter, so any caller can swap the sample without
        /// changing the payload's timestamp.
        /// </summary>
        public MultipleFacesInfoData MultipleFacesInfoData
        {
            get
            {
                return this._multipleFacesInfoData;
            }

            set
            {
                this._multipleFacesInfoData = value;
            }
        }

        public MultipleFacesDataPayload(MultipleFacesInfoData multipleFacesInfoData)
        {
            this._multipleFacesInfoData = multipleFacesInfoData;
            // The timestamp is copied only here, so later writes to either value do not update the
            // other.
            this._timestamp = multipleFacesInfoData.Timestamp;
        }

        public double Timestamp {
            get
            {
                return this._timestamp;
            }

            private set
            {
                this._timestamp = value;
            }
        }

        /// <summary>
        /// The copy receives a new sample built from Timestamp and both face positions, so a
        /// Timestamp changed through the collection ends up in the copied sample too.
        /// </summary>
        public MultipleFacesDataPayload CreateDeepCopy()
        {

            var newElement = new MultipleFacesDataPayload(
                this.MultipleFacesInfoData = new MultipleFacesInfoData(this.Timestamp, this.MultipleFacesInfoData.FaceOnePosition, this.MultipleFacesInfoData.FaceTwoPosition)
            );

            if (this.ExtraProperties != null)
            {
                // The copy is held as the base type to meet the exact-type rule for ref arguments.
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
        private PropertyCollection<MultipleFacesDataPayload> EnsureFuncProperties()
        {
            var propertyCollection = new PropertyCollection<MultipleFacesDataPayload>
            {
                InteractionObject = this
            };
            // Timestamp is the only writable entry; FaceOnePosition and FaceTwoPosition are read
            // from the sample, converted to a property bag on every read, and their setters ignore
            // any value.
            propertyCollection.Properties = new System.Collections.Generic.Dictionary<string, IProperty>
                {
                    { "Timestamp", new FuncProperty<MultipleFacesDataPayload, double>("Timestamp", payload => payload._timestamp, (payload, value) => payload._timestamp = value)
                        {
                            PropertyCollection = propertyCollection
                        }
                    },
                    { "FaceOnePosition", new FuncProperty<MultipleFacesDataPayload, IPropertyBag>("FaceOnePosition", payload => payload.MultipleFacesInfoData.FaceOnePosition.ConvertToPropertyBag(), (payload, value) => { })
                        {
                            PropertyCollection = propertyCollection
                        }
                    },
                    { "FaceTwoPosition", new FuncProperty<MultipleFacesDataPayload, IPropertyBag>("FaceTwoPosition", payload => payload.MultipleFacesInfoData.FaceTwoPosition.ConvertToPropertyBag(), (payload, value) => { })
                        {
                            PropertyCollection = propertyCollection
                        }
                    }
                };
            return propertyCollection;
            }
    }
}
