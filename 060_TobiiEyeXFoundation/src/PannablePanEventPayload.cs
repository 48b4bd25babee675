/*
 * Carries a pan velocity event payload whose velocity is converted into client pixel units through
 * an ISpaceChanger. The _wasConverted flag keeps a second ConvertToClientCoordinates call from
 * scaling the vector again. Both deep copy entry points share one private DeepCopy that carries
 * the flag along. The property collection exposes the velocity as separate X and Y doubles, next
 * to an event type that is fixed.
 */
using System.Collections.Generic;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    public class PannablePanEventPayload : PanEventPayload, ICopyable<PannablePanEventPayload>, ICopyableObject
    {
        private Vector2 _panVelocity;
        /// <summary>
        /// The first conversion sets this flag and nothing clears it, so it guards every later
        /// conversion of this instance.
        /// </summary>
        private bool _wasConverted;

        public PannableEventType PannableEventType { get => PannableEventType.PanVelocity; }

        public Vector2 PanVelocity { get => _panVelocity; set => _panVelocity = value; }

        public PannablePanEventPayload CreateDeepCopy() => DeepCopy();
        /// <summary>
        /// Returns the same copy as CreateDeepCopy, typed as the base payload.
        /// </summary>
        protected override PanEventPayload CreateDerivedDeepCopy() => DeepCopy();

        public override void ConvertToClientCoordinates(ISpaceChanger spaceChanger)
        {
            // Makes the call idempotent: a velocity converted once is left unchanged on a second
            // call instead of being converted twice.
            if (_wasConverted) return;
            PanVelocity = spaceChanger.ToPixelUnit(PanVelocity);
            _wasConverted = true;
        }

        /// <summary>
        /// Copies the velocity, the conversion flag and any extra properties, so a copy of a
        /// converted payload is not converted again.
        /// </summary>
        private PannablePanEventPayload DeepCopy()
        {
            var target = new PannablePanEventPayload
            {
                PanVelocity = PanVelocity,
                _wasConverted = _wasConverted
            };

            if (ExtraProperties != null)
            {
                // The new payload goes into a base-typed local so it can be passed by ref when the
                // extra properties are copied.
                var t = (InteractionObjectBase) target;
                CopyExtraProperties(ref t);
            }
            return target;
        }

        public override object CreateDeepObjectCopy() => CreateDeepCopy();

        protected override Dictionary<string, IProperty> EnsureTypeProperties() => EnsureFuncProperties().Properties;

        private PropertyCollection<PannablePanEventPayload> EnsureFuncProperties()
        {
            var collection = new PropertyCollection<PannablePanEventPayload> { InteractionObject = this };
            // The X and Y entries read and write the vector field directly, so a write through the
            // bag changes PanVelocity without touching the conversion flag. The event type entry
            // ignores writes.
            collection.Properties = new Dictionary<string, IProperty>
            {
                {
                    "PannableEventType",
                    new FuncProperty<PannablePanEventPayload, PannableEventType>(
                        "PannableEventType",
                        _ => PannableEventType.PanVelocity,
                        (payload, value) => { }
                        ) {PropertyCollection = collection}
                },
                {
                    "PanVelocityX",
                    new FuncProperty<PannablePanEventPayload, double>("PanVelocityX",
                        payload => payload._panVelocity.X,
                        (payload, value) => payload._panVelocity.X = value
                        ) {PropertyCollection = collection}
                },
                {
                    "PanVelocityY",
                    new FuncProperty<PannablePanEventPayload, double>("PanVelocityY",
                        payload => payload._panVelocity.Y,
                        (payload, value) => payload._panVelocity.Y = value
                        ) {PropertyCollection = collection}
                }
            };
            return collection;
        }

    }
}
