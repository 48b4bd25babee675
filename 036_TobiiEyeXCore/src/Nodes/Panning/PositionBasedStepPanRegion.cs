/*
 * Pans in discrete steps. Gaze must first dwell for _dwellTime, and then each step runs for a time
 * that _stepTimeCalculator computes from the gaze position. The state between calls lives in the
 * aggregate value that UpdateAggregate returns and GetVelocityFactorForTime reads. Values from
 * -_dwellTime up to 0 count the dwell, positive infinity marks the moment a step starts, and
 * values above 100 are 100 plus the time elapsed in the current step.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core.Nodes.Panning {
    internal class PositionBasedStepPanRegion : PanRegionBase {
        private readonly double _dwellTime;
        private readonly Func<Tobii.Tech.NETCommon.Mathematics.Vector2, double> _stepTimeCalculator;
        private readonly Func<Tobii.Tech.NETCommon.Mathematics.Vector2, Tobii.Tech.NETCommon.Mathematics.Vector2> _velocityFactorPerPosition;

        public PositionBasedStepPanRegion(string id, IInteractor interactor, Tobii.Tech.NETCommon.Mathematics.Rectangle bounds, double baseSpeed, double dwellTime, Func<Tobii.Tech.NETCommon.Mathematics.Vector2, double> stepTimeCalculator,
            Func<Tobii.Tech.NETCommon.Mathematics.Vector2, Tobii.Tech.NETCommon.Mathematics.Vector2> velocityFactorPerPosition) : base(id, interactor, bounds, baseSpeed) {
            _dwellTime = dwellTime;
            _stepTimeCalculator = stepTimeCalculator;
            _velocityFactorPerPosition = velocityFactorPerPosition;
        }

        /// <summary>
        /// With a dwell time at or below 1e-6, continuous gaze data is not requested, since the
        /// first step then fires at once.
        /// </summary>
        public override bool NeedsContinousGazeData => _dwellTime > 1e-6f;

        protected override Tobii.Tech.NETCommon.Mathematics.Vector2 GetVelocityFactorForPosition(Tobii.Tech.NETCommon.Mathematics.Vector2 pos, PanInputMode inputMode) {
            // Unlike the plain position-based region, this ignores inputMode and bounds and always
            // calls the per-position function.
            return _velocityFactorPerPosition(pos);
        }

        protected override Tobii.Tech.NETCommon.Mathematics.Vector2 GetVelocityFactorForTime(double time, double lastTime, Tobii.Tech.NETCommon.Mathematics.Vector2 currentVelocity, Tobii.Tech.NETCommon.Mathematics.Vector2 pos, double aggregate, PanInputMode inputMode) {
            // Infinity, the start of a step, gives an infinite factor. Any value above 1e-6,
            // including the above-100 step timer, gives NaN components. Dwell values of zero or
            // below give zero.
            if (double.IsPositiveInfinity(aggregate)) {
                return new Tobii.Tech.NETCommon.Mathematics.Vector2(double.PositiveInfinity);
            }
            if (aggregate > 1e-6f) {
                return new Tobii.Tech.NETCommon.Mathematics.Vector2(double.NaN);
            }
            return new Tobii.Tech.NETCommon.Mathematics.Vector2(0);
        }

        protected override double UpdateAggregate(double time, double lastTime, Tobii.Tech.NETCommon.Mathematics.Vector2 currentVelocity, Tobii.Tech.NETCommon.Mathematics.Vector2 pos, double aggregate, PanInputMode inputMode) {
            // Outside Accelerating input, an idle aggregate stays at 0, but a dwell or step
            // already under way keeps advancing.
            if ((inputMode != PanInputMode.Accelerating) && MathHelper.Approximately(aggregate, 0)) {
                return 0;
            }

            var retVal = 0.0;

            var myAggregate = 0.0;

            // Zero or negative infinity means no dwell has begun, so one starts at -_dwellTime. If
            // the dwell time is zero, positive infinity is returned at once instead.
            if (MathHelper.Approximately(aggregate, 0) || double.IsNegativeInfinity(aggregate)) {
                if (MathHelper.Approximately(_dwellTime, 0)) {
                    // if the dwell time is zero then we do the first step immediately once the gaze is over 
                    return double.PositiveInfinity;
                }
                myAggregate = -_dwellTime;
            }
            else if (double.IsPositiveInfinity(aggregate)) {
                // if we are in a step whose progress is displayed, we should stay there
                myAggregate = 101;
            }
            else {
                // we need to take a local copy so that we do not update aggregates ourselves                                                         
                myAggregate = aggregate;
            }

            // If either timestamp is infinite, the time difference is replaced by 30.
            var timeDiff = time - lastTime;
            if (double.IsInfinity(timeDiff)) {
                timeDiff = 30.0;
            }

            // Example with a step time of 200: after the step starts at 101, the value rises by
            // timeDiff each call. Once it passes 300, the step ends and a new dwell begins at
            // -_dwellTime.
            if (myAggregate > 100) {
                myAggregate += timeDiff;
                if (myAggregate > _stepTimeCalculator(pos) + 100) {
                    myAggregate = -_dwellTime;
                }
            }
            else {
                // Adds timeDiff capped at 35, so a gap of 50 adds 35 and a gap of 20 adds 20. With
                // a dwell of 100 and 50-unit gaps, the value goes -100, -65, -30, then 5, which
                // completes the dwell.
                myAggregate += timeDiff - MathHelper.Max(timeDiff - 35.0, 0.0);

                // A dwell that lands on zero is nudged to 1, so it counts as complete in the next
                // check.
                if (MathHelper.Approximately(myAggregate, 0)) {
                    myAggregate++;
                }

                if (myAggregate > 0) {
                    myAggregate = double.PositiveInfinity;
                }
                else if (myAggregate < -_dwellTime) {
                    // Keeps a negative timeDiff from pushing the dwell below its starting value.
                    myAggregate = -_dwellTime;
                }
            }

            retVal = myAggregate;
            return retVal;
        }
    }
}
