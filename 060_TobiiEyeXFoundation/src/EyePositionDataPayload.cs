/*
 * Wraps one timestamped eye-position sample and exposes it through the property-bag machinery of
 * InteractionObjectBase. The sample lives in a single protected field that the public property,
 * the deep copy and the bag accessors all read. EnsureTypeProperties builds a name-to-accessor
 * table each time it is called. In that table only Timestamp can be written; every eye entry is
 * read-only, and position vectors are turned into nested property bags when they are read.
 * CreateDeepCopy rebuilds the sample and then carries over any extra properties beyond that table.
 */
using System.Collections.Generic;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Foundation
{
    public class EyePositionDataPayload : InteractionObjectBase, ICopyable<EyePositionDataPayload>
    {
        /// <summary>
        /// This is the single store for the sample. The property, CreateDeepCopy and each bag entry
        /// below all read this field, so assigning a new sample through the setter changes what
        /// every one of them sees.
        /// </summary>
        protected TimestampedEyePosition _timestampedEyePosition;

        public TimestampedEyePosition TimestampedEyePosition
        {
            get => _timestampedEyePosition;
            set => _timestampedEyePosition = value;
        }

        #region ICopyableObject<EyePositionDataPayload>

        public EyePositionDataPayload CreateDeepCopy()
        {
            // The copy gets a new TimestampedEyePosition and a new EyePosition built from all
            // eight components of the current one. Assigning a new sample or new Data on this
            // payload afterwards therefore does not affect the copy.
            var other = new EyePositionDataPayload
            {
                _timestampedEyePosition = new TimestampedEyePosition
                {
                    Data = new EyePosition(
                        _timestampedEyePosition.Data.LeftEyePosition,
                        _timestampedEyePosition.Data.RightEyePosition,
                        _timestampedEyePosition.Data.LeftEyePositionNormalized,
                        _timestampedEyePosition.Data.RightEyePositionNormalized,
                        _timestampedEyePosition.Data.HasLeftEyePosition, _timestampedEyePosition.Data.HasRightEyePosition,
                        _timestampedEyePosition.Data.LeftEyeTracked, _timestampedEyePosition.Data.RightEyeTracked),
                    Timestamp = _timestampedEyePosition.Timestamp
                }
            };

            // When ExtraProperties is null the copy gets none and this step is skipped; otherwise
            // CopyExtraProperties moves them onto the new object.
            if (ExtraProperties != null)
            {
                // A ref argument must match the parameter type exactly, so the derived instance is
                // first held in a local typed as InteractionObjectBase.
                var copy = (InteractionObjectBase) other;
                CopyExtraProperties(ref copy);
            }

            return other;
        }

        /// <summary>
        /// Untyped entry point that returns the same result as CreateDeepCopy, typed as object for
        /// callers that do not know the payload type.
        /// </summary>
        public object CreateDeepObjectCopy()
        {
            return CreateDeepCopy();
        }

        #endregion

        #region IPropertyBag<EyePositionDataPayload>

        /// <summary>
        /// Supplies this type's fixed name-to-accessor table, building a new one on every call.
        /// </summary>
        protected override Dictionary<string, IProperty> EnsureTypeProperties()
        {
            return EnsureFuncProperties().Properties;
        }

        private PropertyCollection<EyePositionDataPayload> EnsureFuncProperties()
        {
            // The collection is tied to this instance, and each entry below gets a reference back
            // to it. The getter and setter lambdas take the payload as an argument rather than
            // capturing this.
            var propertyCollection = new PropertyCollection<EyePositionDataPayload> {InteractionObject = this};
            // Only Timestamp has a working setter. Every eye entry takes a do-nothing setter, so
            // writing, for example, HasLeftEyePosition through the bag has no effect on the stored
            // sample, and reads keep reflecting the sample.
            propertyCollection.Properties = new Dictionary<string, IProperty>
            {
                {
                    "Timestamp",
                    new FuncProperty<EyePositionDataPayload, double>(
                        "Timestamp",
                        payload => payload._timestampedEyePosition.Timestamp,
                        (payload, value) => payload._timestampedEyePosition.Timestamp = value)
                    {
                        PropertyCollection = propertyCollection
                    }
                },
                {
                    "HasLeftEyePosition",
                    new FuncProperty<EyePositionDataPayload, bool>(
                        "HasLeftEyePosition",
                        payload => payload._timestampedEyePosition.Data.HasLeftEyePosition,
                        (_, __) => { })
                    {
                        PropertyCollection = propertyCollection
                    }
                },
                {
                    "HasRightEyePosition",
                    new FuncProperty<EyePositionDataPayload, bool>(
                        "HasRightEyePosition",
                        payload => payload._timestampedEyePosition.Data.HasRightEyePosition,
                        (_, __) => { })
                    {
                        PropertyCollection = propertyCollection
                    }
                },
                {
                    "LeftEyePosition",
                    new FuncProperty<EyePositionDataPayload, IPropertyBag>(
                        "LeftEyePosition",
                        payload => payload._timestampedEyePosition.Data.LeftEyePosition.ConvertToPropertyBag(),
                        (_, __) => { })
                    {
                        // Each read calls ConvertToPropertyBag on the vector as it is at that
                        // moment, so the result follows the current sample.
                        PropertyCollection = propertyCollection
                    }
                },
                {
                    "RightEyePosition",
                    new FuncProperty<EyePositionDataPayload, IPropertyBag>(
                        "RightEyePosition",
                        payload => payload._timestampedEyePosition.Data.RightEyePosition.ConvertToPropertyBag(),
                        (_, __) => { })
                    {
                        PropertyCollection = propertyCollection
                    }
                },
                {
                    "LeftEyePositionNormalized",
                    new FuncProperty<EyePositionDataPayload, IPropertyBag>(
                        "LeftEyePositionNormalized",
                        payload => payload._timestampedEyePosition.Data.LeftEyePositionNormalized.ConvertToPropertyBag(),
                        (_, __) => { })
                    {
                        // Normalized and raw positions appear as separate entries, and each is
                        // read-only like the other eye entries.
                        PropertyCollection = propertyCollection
                    }
                },
                {
                    "RightEyePositionNormalized",
                    new FuncProperty<EyePositionDataPayload, IPropertyBag>(
                        "RightEyePositionNormalized",
                        payload => payload._timestampedEyePosition.Data.RightEyePositionNormalized.ConvertToPropertyBag(),
                        (_, __) => { })
                    {
                        PropertyCollection = propertyCollection
                    }
                },
            };
            // EnsureTypeProperties keeps only the Properties dictionary of this collection.
            return propertyCollection;
        }

        #endregion
    }
}
