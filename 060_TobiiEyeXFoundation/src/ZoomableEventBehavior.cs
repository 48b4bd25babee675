/*
 * Represents a zoom event as a behavior: a timestamp plus a payload holding the gaze point and the
 * zoom direction. Create builds it from a timestamped gaze point, ConvertToClientCoordinates moves
 * the point into pixel space once, and CreateDeepCopy copies the payload too. Both classes expose
 * their fields to the property bag through FuncProperty getters and setters, which read and write
 * the backing fields directly.
 */
using System.Collections.Generic;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

#pragma warning disable 1591

namespace Tobii.EyeX.Foundation
{
    public class ZoomableEventBehavior : InteractionObjectBase, IBehavior, IClientSpaceConvertable, ICopyable<ZoomableEventBehavior>
    {
        /// <summary>
        /// Fixed behavior type, returned both by BehaviorType and by the property bag entry, whose
        /// setter ignores writes.
        /// </summary>
        private const BehaviorType Zoom2DBehaviorType = (BehaviorType)10000001;

        /// <summary>
        /// The timestamp comes from the gaze point's timestamp and the point from its Data; a null
        /// zoomGazePoint throws NullReferenceException.
        /// </summary>
        public static ZoomableEventBehavior Create(TimestampedVector2 zoomGazePoint, string zoomDirection)
        {
            var behavior = new ZoomableEventBehavior();
            behavior._timestamp = zoomGazePoint.Timestamp;
            behavior._payload = new ZoomableEventPayload
            {
                ZoomGazePoint = zoomGazePoint.Data,
                ZoomDirection = zoomDirection
            };
            return behavior;
        }

        public BehaviorType BehaviorType => Zoom2DBehaviorType;

        public double Timestamp => _timestamp;

        /// <summary>
        /// Through IBehavior the payload itself serves as the data bag, not a copy of it.
        /// </summary>
        IPropertyBag IBehavior.Data => _payload;

        private ZoomableEventPayload _payload;
        private double _timestamp;
        /// <summary>
        /// Set after the first conversion; without it, a second call would apply ToPixelSpace to a
        /// point already in pixel space.
        /// </summary>
        private bool _wasConverted;

        public void ConvertToClientCoordinates(ISpaceChanger spaceChanger)
        {
            if(_wasConverted) { return; }

            // Writes through Data, so the payload object changes in place. A behavior made by the
            // parameterless constructor has no payload and throws here.
            Data.ZoomGazePoint = spaceChanger.ToPixelSpace(Data.ZoomGazePoint);
            _wasConverted = true;
        }

        /// <summary>
        /// Returns the live payload, so edits made through it change this behavior.
        /// </summary>
        public ZoomableEventPayload Data { get { return _payload; } }

        /// <summary>
        /// The copy carries the converted flag, so ConvertToClientCoordinates does not convert
        /// it again. ExtraProperties are copied only when present.
        /// </summary>
        public ZoomableEventBehavior CreateDeepCopy()
        {
            // The payload is deep-copied, so changing the copy's gaze point leaves the original
            // untouched.
            var copy = new ZoomableEventBehavior
                     {
                         _timestamp = _timestamp,
                         _payload = _payload.CreateDeepCopy(),
                         _wasConverted = _wasConverted
                     };

            if (ExtraProperties != null)
            {
                // A ref argument must match the parameter type exactly, so the copy is passed
                // through a base-typed local.
                InteractionObjectBase copyBase = copy;
                CopyExtraProperties(ref copyBase);
            }
            return copy;
        }

        public object CreateDeepObjectCopy()
        {
            return CreateDeepCopy();
        }

        protected override Dictionary<string, IProperty> EnsureTypeProperties()
        {
            // Builds a new dictionary on every call from the collection below.
            return EnsureFuncProperties().Properties;
        }

        private PropertyCollection<ZoomableEventBehavior> EnsureFuncProperties()
        {
            var props = new PropertyCollection<ZoomableEventBehavior>()
            {
                InteractionObject = this
            };
            // Each property points back at props through PropertyCollection. The getters and
            // setters take the behavior as an argument rather than capturing this.
            props.Properties = new Dictionary<string, IProperty>
            {
                {
                    "BehaviorType",
                    new FuncProperty<ZoomableEventBehavior, BehaviorType>("BehaviorType",
                        _ => Zoom2DBehaviorType,
                        (_, __) => { }) { PropertyCollection = props}
                },
                {
                    "Timestamp",
                    new FuncProperty<ZoomableEventBehavior, double>("Timestamp",
                        behavior => behavior._timestamp,
                        (behavior, value) => behavior._timestamp = value) { PropertyCollection = props}
                },
                {
                    "Data",
                    new FuncProperty<ZoomableEventBehavior, ZoomableEventPayload>("Data",
                        behavior => behavior._payload,
                        (behavior, value) => behavior._payload = value) { PropertyCollection = props}
                }
            };

            return props;
        }
    }

    /// <summary>
    /// Plain holder of a zoom direction string and a gaze point, with a deep copy and property-bag
    /// entries.
    /// </summary>
    public class ZoomableEventPayload : InteractionObjectBase, ICopyable<ZoomableEventPayload>
    {
        private string _zoomDirection;

        private Vector2 _zoomGazePoint;

        public Vector2 ZoomGazePoint
        {
            get { return _zoomGazePoint; }
            set { _zoomGazePoint = value; }
        }

        public string ZoomDirection
        {
            get { return _zoomDirection; }
            set { _zoomDirection = value; }
        }

        public ZoomableEventPayload CreateDeepCopy()
        {
            // The gaze point is rebuilt from X and Y instead of sharing the original value.
            var copy = new ZoomableEventPayload
            {
                _zoomDirection = _zoomDirection,
                _zoomGazePoint = new Vector2(_zoomGazePoint.X, _zoomGazePoint.Y)
            };

            if (ExtraProperties != null)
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

        protected override Dictionary<string, IProperty> EnsureTypeProperties()
        {
            return EnsureFuncProperties().Properties;

        }

        private PropertyCollection<ZoomableEventPayload> EnsureFuncProperties()
        {
            var props = new PropertyCollection<ZoomableEventPayload>()
            {
                InteractionObject = this
            };
            // The gaze point is split into two double entries, so writing 5 to ZoomGazePointX
            // changes only X and leaves Y as it was.
            props.Properties = new Dictionary<string, IProperty>
            {
                {
                    "ZoomDirection",
                    new FuncProperty<ZoomableEventPayload, string>("ZoomDirection",
                        payload => payload._zoomDirection,
                        (payload, value) => payload._zoomDirection = value) { PropertyCollection = props}
                },
                {
                    "ZoomGazePointX",
                    new FuncProperty<ZoomableEventPayload, double>("ZoomGazePointX",
                        payload => payload._zoomGazePoint.X,
                        (payload, value) => payload._zoomGazePoint.X = value) { PropertyCollection = props}
                },
                {
                    "ZoomGazePointY",
                    new FuncProperty<ZoomableEventPayload, double>("ZoomGazePointY",
                        payload => payload._zoomGazePoint.Y,
                        (payload, value) => payload._zoomGazePoint.Y = value) { PropertyCollection = props}
                }
            };

            return props;
        }
    }
}
