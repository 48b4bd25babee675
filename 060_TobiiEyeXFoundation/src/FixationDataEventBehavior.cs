/*
 * Carries one fixation event as a behavior: its own engine timestamp plus a
 * FixationPointDataPayload holding the mode, event type, data timestamp and point. Create fills
 * both from raw values. ConvertToClientCoordinates later rewrites the payload's point into pixel
 * space through the supplied space changer. A private flag limits that conversion to once per
 * object, and deep copies carry the flag with them. The property-bag table exposes the behavior
 * type, the engine timestamp and the payload.
 */
using System.Collections.Generic;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    public class FixationDataEventBehavior : InteractionObjectBase, IBehavior, IClientSpaceConvertable, ICopyable<FixationDataEventBehavior>
    {
        private FixationPointDataPayload _payload;
        /// <summary>
        /// The engine timestamp, kept apart from the payload's own Timestamp, which Create fills
        /// from dataTimestamp.
        /// </summary>
        private double _timestamp;

        public BehaviorType BehaviorType => BehaviorType.Fixation;

        /// <summary>
        /// Read-only in code, but the bag's Timestamp entry below can still overwrite it.
        /// </summary>
        public double Timestamp => _timestamp;

        IPropertyBag IBehavior.Data => _payload;

        /// <summary>
        /// Set after the first conversion and never cleared, so every later call returns at once.
        /// </summary>
        private bool _wasConverted;

        public void ConvertToClientCoordinates(ISpaceChanger spaceChanger)
        {
            if (_wasConverted)
            {
                // Don't convert the data twice.
                return;
            }
            // Data returns the payload object itself, so this assignment changes the point that
            // IBehavior.Data and the bag also expose.
            Data.FixationPoint = spaceChanger.ToPixelSpace(Data.FixationPoint);
            _wasConverted = true;
        }

        public FixationPointDataPayload Data => _payload;

        public static FixationDataEventBehavior Create(
            double engineTimestamp,
            FixationDataMode mode,
            FixationDataEventType eventType,
            double dataTimestamp,
            double x,
            double y)
        {
            // Create(10, mode, eventType, 8, 300, 200) yields Timestamp 10 on the behavior, and
            // Timestamp 8 with point (300, 200) on the payload. The point stays as given until
            // ConvertToClientCoordinates runs.
            return new FixationDataEventBehavior
            {
                _timestamp = engineTimestamp,
                _payload = new FixationPointDataPayload
                {
                    Mode = mode,
                    EventType = eventType,
                    Timestamp = dataTimestamp,
                    FixationPoint = new Vector2(x, y),
                }
            };
        }

        /// <summary>
        /// The copy keeps _wasConverted, so calling ConvertToClientCoordinates on a copy of
        /// an already converted event leaves its point as it is.
        /// </summary>
        public FixationDataEventBehavior CreateDeepCopy()
        {
            var other = new FixationDataEventBehavior
            {
                _timestamp = _timestamp,
                _payload = _payload.CreateDeepCopy(),
                _wasConverted = _wasConverted
            };
            // Extra properties are carried over only when this object has any. The cast to a
            // base-typed local is needed because a ref argument must match the parameter type
            // exactly.
            if (ExtraProperties != null)
            {
                var copy = (InteractionObjectBase) other;
                CopyExtraProperties(ref copy);
            }
            return other;
        }

        public object CreateDeepObjectCopy()
        {
            return CreateDeepCopy();
        }

        protected override Dictionary<string, IProperty> EnsureTypeProperties()
        {
            return EnsureFuncProperties().Properties;
        }

        private PropertyCollection<FixationDataEventBehavior> EnsureFuncProperties()
        {
            var propertyCollection = new PropertyCollection<FixationDataEventBehavior> {InteractionObject = this};
            // BehaviorType is read-only through the bag, while Timestamp and Data can both be
            // written. The conversion flag belongs to the behavior, so it stays set even if Data
            // is replaced.
            propertyCollection.Properties = new Dictionary<string, IProperty>
            {
                {
                    "BehaviorType",
                    new FuncProperty<FixationDataEventBehavior, BehaviorType>(
                        "BehaviorType",
                        _ => BehaviorType.Fixation,
                        (_, __) => { })
                    {
                        PropertyCollection = propertyCollection
                    }
                },
                {
                    "Timestamp",
                    new FuncProperty<FixationDataEventBehavior, double>(
                        "Timestamp",
                        behavior => behavior._timestamp,
                        (behavior, value) => behavior._timestamp = value)
                    {
                        PropertyCollection = propertyCollection
                    }
                },
                {
                    "Data",
                    new FuncProperty<FixationDataEventBehavior, FixationPointDataPayload>(
                        "Data",
                        behavior => behavior._payload,
                        (behavior, value) => behavior._payload = value)
                    {
                        PropertyCollection = propertyCollection
                    }
                },
            };
            return propertyCollection;
        }
    }
}
