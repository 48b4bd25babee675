/*
 * Models the gaze point data behavior, whose type is fixed and whose payload carries only a gaze
 * point data mode, together with that payload class. Both classes turn a property bag into typed
 * fields and keep unrecognised keys as extra properties on the base object. Both also expose their
 * fields back as bag entries through EnsureTypeProperties. The behavior's Create(IPropertyBag)
 * hands the nested Data bag to GazePointDataPayload.Create, and the behavior's CreateDeepCopy
 * calls the payload's CreateDeepCopy, so the two classes are built and copied together.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    public class GazePointDataBehavior : InteractionObjectBase, IBehavior, ICopyable<GazePointDataBehavior>
    {
        private GazePointDataPayload _payload;

        public static GazePointDataBehavior Create(GazePointDataMode mode)
        {
            // Builds the payload inline; the behavior type needs no field because it is constant.
            return new GazePointDataBehavior { _payload = new GazePointDataPayload { GazePointDataMode = mode } };
        }

        public static GazePointDataBehavior Create(IPropertyBag sourceBag)
        {
            // The nested Data bag is passed straight to the payload factory, which reads
            // GazePointDataMode from it.
            var data = sourceBag.GetValueLean<IPropertyBag>("Data");
            var self = new GazePointDataBehavior
            {
                _payload = GazePointDataPayload.Create(data),
            };

            var allProps = sourceBag.GetProperties();

            // Extras are only copied when the bag holds more than two entries. A bag with
            // BehaviorType, Data and one extra key has three, so the extra is copied; a bag with
            // Data and one extra key has two, so nothing is copied.
            if (allProps.Length > 2)
            {
                var extraProperties = allProps.Where(prop => prop.Name != "BehaviorType" && prop.Name != "Data");

                foreach (var extraProperty in extraProperties)
                {
                    self.CreateProperty(extraProperty.Name, extraProperty.Value, extraProperty.ValueType, extraProperty.Attributes);
                }
            }

            return self;
        }

        /// <summary>
        /// Always GazePointData; there is no setter, and the bag entry for this key ignores writes.
        /// </summary>
        public BehaviorType BehaviorType
        {
            get { return BehaviorType.GazePointData; }
        }

        IPropertyBag IBehavior.Data
        {
            get { return _payload; }
        }

        public GazePointDataPayload Data
        {
            get { return _payload; }
        }

        public GazePointDataBehavior CreateDeepCopy()
        {
            // Only the payload needs copying, because the behavior type is constant; extra
            // properties follow through the base class.
            var result = new GazePointDataBehavior
            {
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

        private PropertyCollection<GazePointDataBehavior> EnsureFuncProperties()
        {
            var pc = new PropertyCollection<GazePointDataBehavior>
            {
                InteractionObject = this
            };

            // BehaviorType is a read-only constant in bag form: its getter ignores the instance
            // and its setter discards the value. Data reads and writes the typed payload field.
            pc.Properties = new Dictionary<string, IProperty>
            {

                {
                    "BehaviorType",
                    new FuncProperty<GazePointDataBehavior, BehaviorType>(
                        "BehaviorType",
                        _ => BehaviorType.GazePointData,
                        (_, __) => { }
                    )
                    { PropertyCollection = pc }
                },
                {
                    "Data",
                    new FuncProperty<GazePointDataBehavior, GazePointDataPayload>(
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

    public class GazePointDataPayload : InteractionObjectBase, ICopyable<GazePointDataPayload>
    {
        /// <summary>
        /// The only state of the payload. It is read and written by the property, the factory, the
        /// deep copy and the bag entry.
        /// </summary>
        private GazePointDataMode _mode;

        public GazePointDataMode GazePointDataMode
        {
            get
            {
                return _mode;
            }
            set
            {
                _mode = value;
            }
        }

        public static GazePointDataPayload Create(IPropertyBag sourceBag)
        {
            // The mode is read from its own key, and every other key becomes an extra property
            // once the bag holds more than one entry. For example, a bag with GazePointDataMode
            // and one extra key yields one extra property.
            var mode = sourceBag.GetValue<GazePointDataMode>("GazePointDataMode");
            var self = new GazePointDataPayload
            {
                GazePointDataMode = mode,
            };

            var allProps = sourceBag.GetProperties();

            if (allProps.Length > 1)
            {
                var extraProperties = allProps.Where(prop => prop.Name != "GazePointDataMode");
                foreach (var extraProperty in extraProperties)
                {
                    self.CreateProperty(extraProperty.Name, extraProperty.Value, extraProperty.ValueType, extraProperty.Attributes);
                }
            }

            return self;
        }

        public GazePointDataPayload CreateDeepCopy()
        {
            // Copies the mode field directly; extra properties follow through the base class.
            var result = new GazePointDataPayload
            {
                _mode = _mode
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
        protected override Dictionary<string, IProperty> EnsureTypeProperties()
        {
            return EnsureFuncProperties().Properties;
        }

        private PropertyCollection<GazePointDataPayload> EnsureFuncProperties()
        {
            var pc = new PropertyCollection<GazePointDataPayload>
            {
                InteractionObject = this
            };

            // Exposes the mode as the single bag entry, reading and writing the private field.
            pc.Properties = new Dictionary<string, IProperty>
            {

                {
                    "GazePointDataMode",
                    new FuncProperty<GazePointDataPayload, GazePointDataMode>(
                        "GazePointDataMode",
                        payload => payload._mode,
                        (payload, value) => { payload._mode = value; }
                    )
                    { PropertyCollection = pc }
                }
            };
            return pc;
        }
    }
}
