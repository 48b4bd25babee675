/*
 * Carries a pan step event payload: a step vector with a duration, exposed through typed
 * properties and through property entries named PanStepX, PanStepY and PanStepDuration.
 * ConvertToClientCoordinates turns the step into pixel units once, guarded by _wasConverted, and
 * leaves Duration as it is. Deep copies go through one private DeepCopy that keeps the step, the
 * duration, the conversion flag and any extra properties.
 */
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Interaction.Framework;
using System.Collections.Generic;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Foundation
{
    public class PannableStepEventPayload : PanEventPayload, ICopyable<PannableStepEventPayload>, ICopyableObject
    {
        private Vector2 _step;
        private bool _wasConverted;

        public PannableEventType PannableEventType { get => PannableEventType.PanStep; }

        public Vector2 Step { get => _step; set => _step = value; }

        /// <summary>
        /// ConvertToClientCoordinates does not touch this value, so it keeps whatever unit it was
        /// set in.
        /// </summary>
        public double Duration { get; set; }

        public PannableStepEventPayload CreateDeepCopy() => DeepCopy();
        /// <summary>
        /// Gives the base payload type the same copy as CreateDeepCopy.
        /// </summary>
        protected override PanEventPayload CreateDerivedDeepCopy() => DeepCopy();

        public override void ConvertToClientCoordinates(ISpaceChanger spaceChanger)
        {
            // A second call returns here, so a step such as (10, 0) that has been scaled once is
            // not scaled again.
            if (_wasConverted) return;
            Step = spaceChanger.ToPixelUnit(Step);
            _wasConverted = true;
        }

        /// <summary>
        /// The conversion flag is copied, so converting a copy of an already converted step
        /// leaves it as it is.
        /// </summary>
        private PannableStepEventPayload DeepCopy()
        {
            var target = new PannableStepEventPayload
            {
                Step = Step,
                Duration = Duration,
                _wasConverted = _wasConverted,
            };

            if (ExtraProperties != null)
            {
                // The new payload goes into a base-typed local so it can be passed by ref when the
                // extra properties are copied.
                var t = (InteractionObjectBase)target;
                CopyExtraProperties(ref t);
            }

            return target;
        }

        public override object CreateDeepObjectCopy() => CreateDeepCopy();

        protected override Dictionary<string, IProperty> EnsureTypeProperties() => EnsureFuncProperties().Properties;

        private PropertyCollection<PannableStepEventPayload> EnsureFuncProperties()
        {
            var collection = new PropertyCollection<PannableStepEventPayload>{ InteractionObject = this };

            // The event type entry ignores writes, so it stays PanStep. The step and duration
            // entries write straight to their fields and leave the conversion flag as it was.
            collection.Properties = new Dictionary<string, IProperty>
            {
                {
                    "PannableEventType",
                    new FuncProperty<PannableStepEventPayload, PannableEventType>("PannableEventType",
                        _ => PannableEventType.PanStep,
                        (payload, value) => { }
                        ) {PropertyCollection = collection}
                },
                {
                    "PanStepX",
                    new FuncProperty<PannableStepEventPayload, double>("PanStepX",
                        payload => payload._step.X,
                        (payload, value) => payload._step.X = value
                        ) {PropertyCollection = collection}
                },
                {
                    "PanStepY",
                    new FuncProperty<PannableStepEventPayload, double>("PanStepY",
                        payload => payload._step.Y,
                        (payload, value) => payload._step.Y = value
                        ) {PropertyCollection = collection}
                },
                {
                    "PanStepDuration",
                    new FuncProperty<PannableStepEventPayload, double>("PanStepDuration",
                        payload => payload.Duration,
                        (payload, value) => payload.Duration = value
                        ) {PropertyCollection = collection}
                }
            };
            return collection;
        }
    }
}
