/*
 * Holds a single fixation point together with its mode, event type and timestamp, and exposes them
 * as named property-bag entries. Mode, EventType and Timestamp are plain auto-properties. The
 * point is kept in a backing field so the bag can read and write its X and Y separately. Every bag
 * entry can be written, and a deep copy reproduces all four values plus any extra properties.
 */
using System.Collections.Generic;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    public class FixationPointDataPayload : InteractionObjectBase, ICopyable<FixationPointDataPayload>
    {
        /// <summary>
        /// The bag's X and Y entries write straight into this field rather than through
        /// FixationPoint, so one component changes without assigning a new vector. Setting X to 400
        /// on (300, 200) gives (400, 200).
        /// </summary>
        private Vector2 _fixationPoint;

        public FixationDataMode Mode { get; set; }
        public FixationDataEventType EventType { get; set; }

        public double Timestamp { get; set; }

        public Vector2 FixationPoint
        {
            get => _fixationPoint;
            set => _fixationPoint = value;
        }

        #region ICopyableObject<FixationPointDataPayload>

        public FixationPointDataPayload CreateDeepCopy()
        {
            // All four values are assigned in the initializer; FixationPoint goes through its
            // setter, which only stores the value.
            var other = new FixationPointDataPayload
            {
                Mode = Mode,
                EventType = EventType,
                Timestamp = Timestamp,
                FixationPoint = FixationPoint
            };
            // Extra properties are copied only when present. The local of type
            // InteractionObjectBase exists because a ref argument must match the parameter type
            // exactly.
            if (ExtraProperties != null)
            {
                var copy = (InteractionObjectBase)other;
                CopyExtraProperties(ref copy);
            }
            return other;
        }

        public object CreateDeepObjectCopy()
        {
            return CreateDeepCopy();
        }
        #endregion

        #region IPropertyBag<FixationPointDataPayload>

        /// <summary>
        /// Builds a new table on every call; the dictionary keys are the names callers use in the
        /// bag.
        /// </summary>
        protected override Dictionary<string, IProperty> EnsureTypeProperties()
        {
            return EnsureFuncProperties().Properties;
        }

        private PropertyCollection<FixationPointDataPayload> EnsureFuncProperties()
        {
            var propertyCollection = new PropertyCollection<FixationPointDataPayload> {InteractionObject = this};
            // Bag names do not always match member names. FixationDataMode maps to Mode and
            // FixationDataEventType maps to EventType, while the point appears as two separate
            // entries, X and Y.
            propertyCollection.Properties = new Dictionary<string, IProperty>
            {
                {
                    "FixationDataMode",
                    new FuncProperty<FixationPointDataPayload, FixationDataMode>(
                        "FixationDataMode",
                        payload => payload.Mode,
                        (payload, value) => payload.Mode = value)
                    {
                        PropertyCollection = propertyCollection
                    }
                },
                {
                    "FixationDataEventType",
                    new FuncProperty<FixationPointDataPayload, FixationDataEventType>(
                        "FixationDataEventType",
                        payload => payload.EventType,
                        (payload, value) => payload.EventType = value)
                    {
                        PropertyCollection = propertyCollection
                    }
                },
                {
                    "Timestamp",
                    new FuncProperty<FixationPointDataPayload, double>(
                        "Timestamp",
                        payload => payload.Timestamp,
                        (payload, value) => payload.Timestamp = value)
                    {
                        PropertyCollection = propertyCollection
                    }
                },
                {
                    "X",
                    new FuncProperty<FixationPointDataPayload, double>(
                        "X",
                        payload => payload._fixationPoint.X,
                        (payload, value) => payload._fixationPoint.X = value)
                    {
                        PropertyCollection = propertyCollection
                    }
                },
                {
                    "Y",
                    new FuncProperty<FixationPointDataPayload, double>(
                        "Y",
                        payload => payload._fixationPoint.Y,
                        (payload, value) => payload._fixationPoint.Y = value)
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
