using System;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core.Nodes.Panning
{
    /// <summary>
    /// A region whose speed builds up while accelerating and runs down after the input is released,
    /// in the direction the direction function gives. The speed factor (0..1 of the base speed) is
    /// carried from tick to tick in the pan info's velocity, so momentum handed over from another
    /// region continues here.
    /// </summary>
    internal class MomentumPanRegion : PanRegionBase
    {
        private readonly double _accelerationTimeMs;
        private readonly double _decelerationTimeMs;
        private readonly double _accelerationCutOff;
        private readonly double _decelerationCutOff;
        private readonly double _startingSpeed;
        private readonly Func<Vector2, Vector2> _direction;

        public MomentumPanRegion(string id, IInteractor interactor, Rectangle bounds, double baseSpeed,
            double accelerationTimeMs, double decelerationTimeMs, double accelerationCutOff, double decelerationCutOff,
            double startingSpeed, Func<Vector2, Vector2> direction) : base(id, interactor, bounds, baseSpeed)
        {
            _accelerationTimeMs = accelerationTimeMs;
            _decelerationTimeMs = decelerationTimeMs;
            _accelerationCutOff = accelerationCutOff;
            _decelerationCutOff = decelerationCutOff;
            _startingSpeed = startingSpeed;
            _direction = direction;
        }

        /// <summary>
        /// The speed is recomputed on the repeated clock ticks; fresh gaze is not needed.
        /// </summary>
        public override bool NeedsContinousGazeData => false;

        protected override Vector2 GetVelocityFactorForPosition(Vector2 pos, PanInputMode inputMode)
        {
            return _direction(pos);
        }

        protected override Vector2 GetVelocityFactorForTime(double time, double lastTime, Vector2 currentVelocity, Vector2 pos, double aggregate, PanInputMode inputMode)
        {
            var speedFactor = BaseSpeed > 0 && !double.IsNaN(currentVelocity.X) ? currentVelocity.Length() / BaseSpeed : 0.0;
            var timeDiff = time - lastTime;
            if (double.IsInfinity(timeDiff) || double.IsNaN(timeDiff) || timeDiff < 0)
            {
                timeDiff = 0;
            }

            switch (inputMode)
            {
                case PanInputMode.Accelerating:
                    speedFactor = MathHelper.Max(speedFactor, _startingSpeed) + timeDiff / _accelerationTimeMs;
                    if (speedFactor > _accelerationCutOff)
                    {
                        speedFactor = 1.0;
                    }
                    break;
                case PanInputMode.Decelerating:
                    speedFactor -= timeDiff / _decelerationTimeMs;
                    if (speedFactor < _decelerationCutOff)
                    {
                        speedFactor = 0.0;
                    }
                    break;
                default:
                    speedFactor = 0.0;
                    break;
            }

            return new Vector2(speedFactor);
        }
    }
}
