/*
 * Computes the next pan state for one rectangular region from a gaze position and the previous
 * state. Subclasses supply a position factor and a time factor. Update chooses the outcome from
 * the time factor and carries a per-region aggregate forward through UpdateAggregate.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Foundation;

namespace Tobii.EyeX.Core.Nodes.Panning
{
    internal abstract class PanRegionBase : IPanRegion
    {
        private readonly IInteractor _interactor;
        private Rectangle _bounds;
        protected readonly double BaseSpeed;

        protected PanRegionBase(string id, IInteractor interactor, Rectangle bounds, double baseSpeed)
        {
            Id = id;
            _interactor = interactor;
            _bounds = bounds;
            BaseSpeed = baseSpeed;
        }

        public abstract bool NeedsContinousGazeData { get; }

        public bool IsInsideBounds(Vector2 vector)
        {
            return _bounds.Contains(vector);
        }

        public Rectangle GetRectBounds()
        {
            return _bounds;
        }

        protected abstract Vector2 GetVelocityFactorForPosition(Vector2 pos, PanInputMode inputMode);
        protected abstract Vector2 GetVelocityFactorForTime(double time, double lastTime,
            Vector2 currentVelocity, Vector2 pos, double aggregate, PanInputMode inputMode);

        public PanRegionState Update(
            PanRegionState currentPanState,
            TimestampedVector2 gazePos,
            PanInputMode inputMode,
            double clockTimestamp)
        {
            // The aggregate is updated first because the time factor below receives the new value
            // rather than the stored one.
            var aggregate = UpdateAggregate(clockTimestamp, currentPanState.PanInfo.Timestamp, currentPanState.PanInfo.Velocity, gazePos.Vector2, currentPanState.Aggregate, inputMode);
            var panState = GetVelocityFactorForPosition(gazePos.Vector2, inputMode);
            var accelerationFactor = GetVelocityFactorForTime(clockTimestamp, currentPanState.PanInfo.Timestamp, currentPanState.PanInfo.Velocity, gazePos.Vector2, aggregate, inputMode);

            var speedVector = Vector2.Zero;
            var direction = Vector2.Zero;
            var startPanning = false;

            // An infinite time factor selects step panning: speed stays zero and the direction is
            // the position factor scaled by BaseSpeed, starting only if its squared length exceeds
            // 1e-6.
            if (Double.IsInfinity(accelerationFactor.X) || Double.IsInfinity(accelerationFactor.Y))
            {
                direction = (panState * BaseSpeed);
                if (MathHelper.Abs(direction.LengthSquared()) > 1.0E-6f)
                {
                    startPanning = true;
                }
            }
            else if (Double.IsNaN(accelerationFactor.X) || Double.IsNaN(accelerationFactor.Y))
            {
                // A NaN time factor is carried through as a NaN speed, with panning started.
                speedVector = new Vector2(Double.NaN);
                startPanning = true;
            }
            else
            {
                speedVector = (panState * accelerationFactor * BaseSpeed);
                var speedVectorLenSquared = speedVector.LengthSquared();

                // Accelerating mode starts on any nonzero speed, while other modes need a length
                // above 4; e.g. speed (3, 2) has squared length 13, so it pans only when
                // accelerating and is otherwise zeroed.
                var accelerationAndMinSpeedMet = speedVectorLenSquared > 1.0E-6f
                     && inputMode == PanInputMode.Accelerating;
                var constantMinSpeedMet = speedVectorLenSquared > 16.0d; // = 4^2, 4 pixels to be considered as panning... removes "minor jitterings"

                if (accelerationAndMinSpeedMet || constantMinSpeedMet)
                {
                    startPanning = true;
                }
                else
                {
                    speedVector = Vector2.Zero;
                }
            }

            // A step duration is derived only when a direction was set, which happens on the
            // infinite-factor path; the clock time stamped here is what the next call reads as
            // lastTime when this state is passed back.
            return new PanRegionState(
                startPanning,
                new TimestampedPanInfo(
                    _interactor,
                    speedVector,
                    direction,
                    direction != Vector2.Zero ? PanRegionSetFactory.GetStepDuration(direction.Length()) : 0,
                    clockTimestamp),
                aggregate);
        }

        /// <summary>
        /// The default returns the aggregate unchanged; overrides can derive a new one from elapsed
        /// time, velocity, position and input mode.
        /// </summary>
        protected virtual double UpdateAggregate(double time, double lastTime, Vector2 currentVelocity, Vector2 pos, double aggregate, PanInputMode inputMode)
        {
            return aggregate;
        }

        public string Id { get; private set; }
    }
}
