/*
 * Holds the tunable values for display attention, each with a default. Setters reject out-of-range
 * values with ArgumentOutOfRangeException. The model reads IsRecentThreshold and Timeout and
 * passes the whole object to the direction algorithm factory. The RayCast intervals are derived
 * from scale and hysteresis on every read.
 */
using Tobii.Tech.NETCommon.Mathematics;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Tobii.Experience.Streaming.Domain.Streams.DisplayAttention
{
    public class DisplayAttentionSettings
    {
        public const double ValidMaxRotationDegrees = 180.0;
        /// <summary>
        /// Equals π, the 180-degree limit expressed in radians.
        /// </summary>
        public const double ValidMaxRotationRad = ValidMaxRotationDegrees * System.Math.PI / ValidMaxRotationDegrees;

        /// <summary>
        /// With these defaults the model treats head samples older than 0.8 s as stale, and 3 s
        /// without a successful evaluation clears the attention screen.
        /// </summary>
        private TimeSpan _isRecentThreshold = TimeSpan.FromMilliseconds(800);
        private TimeSpan _timeout = TimeSpan.FromMilliseconds(3000);
        /// <summary>
        /// The default return angle of 20° is below the 25° threshold; the setters check each value
        /// only against 0..180 and do not enforce that order.
        /// </summary>
        private double _returnThresholdAngleDegrees = 20.0;
        private double _thresholdAngleDegrees = 25.0;
        /// <summary>
        /// EnterScale must lie in [0,1], ExitScale must be at least 1 with no upper bound, and
        /// CenterScale must be non-negative.
        /// </summary>
        private double _enterScale = 0.33;
        private double _exitScale = 1.33;
        private double _centerScale = 0.5;
        private Vector2 _rayCastScale = new Vector2(1, 2.4);
        private Vector2 _rayCastHysteresis = new Vector2(0.5, 0.2);

        /// <summary>
        /// Algorithm is the only setting without a field initializer, so its RayCast default is set
        /// here.
        /// </summary>
        public DisplayAttentionSettings()
        {
            Algorithm = DisplayAttentionAlgorithm.RayCast;
        }

        [SuppressMessage("ReSharper", "ConvertIfStatementToConditionalTernaryExpression")]
        public double ThresholdAngleDegrees
        {
            get => _thresholdAngleDegrees;
            set
            {
                if (value < 0.0 || value > ValidMaxRotationDegrees)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _thresholdAngleDegrees = value;
            }
        }

        [SuppressMessage("ReSharper", "ConvertIfStatementToConditionalTernaryExpression")]
        public double ReturnThresholdAngleDegrees
        {
            get => _returnThresholdAngleDegrees;
            set
            {
                if (value < 0.0 || value > ValidMaxRotationDegrees)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _returnThresholdAngleDegrees = value;
            }
        }

        public DisplayAttentionAlgorithm Algorithm { get; set; }

        [SuppressMessage("ReSharper", "ConvertIfStatementToConditionalTernaryExpression")]
        public double EnterScale
        {
            get => _enterScale;
            set
            {
                if (value is < 0.0 or > 1.0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _enterScale = value;
            }
        }

        [SuppressMessage("ReSharper", "ConvertIfStatementToConditionalTernaryExpression")]
        public double ExitScale
        {
            get => _exitScale;
            set
            {
                if (value < 1.0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _exitScale = value;
            }
        }

        [SuppressMessage("ReSharper", "ConvertIfStatementToConditionalTernaryExpression")]
        public double CenterScale
        {
            get => _centerScale;
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _centerScale = value;
            }
        }

        [SuppressMessage("ReSharper", "ConvertIfStatementToConditionalTernaryExpression")]
        public Vector2 RayCastScale
        {
            get => _rayCastScale;
            set
            {
                // Each component is checked on its own; nothing ties the scale to
                // RayCastHysteresis.
                if (value.X < 0 || value.Y < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _rayCastScale = value;
            }
        }

        [SuppressMessage("ReSharper", "ConvertIfStatementToConditionalTernaryExpression")]
        public Vector2 RayCastHysteresis
        {
            get => _rayCastHysteresis;
            set
            {
                if (value.X < 0 || value.Y < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _rayCastHysteresis = value;
            }
        }

        /// <summary>
        /// Recomputed on each read as scale ± hysteresis: the defaults give [0.5, 1.5] for X and
        /// [2.2, 2.6] for Y. A hysteresis larger than the scale gives a negative lower bound, e.g.
        /// scale 0.3 with hysteresis 0.5 gives [-0.2, 0.8].
        /// </summary>
        public Interval RayCastScaleIntervalX =>
            new Interval(_rayCastScale.X - _rayCastHysteresis.X, _rayCastScale.X + _rayCastHysteresis.X);

        public Interval RayCastScaleIntervalY =>
            new Interval(_rayCastScale.Y - _rayCastHysteresis.Y, _rayCastScale.Y + _rayCastHysteresis.Y);

        [SuppressMessage("ReSharper", "ConvertIfStatementToConditionalTernaryExpression")]
        public TimeSpan IsRecentThreshold
        {
            get => _isRecentThreshold;
            set
            {
                // Zero is accepted; with a zero threshold the model counts a sample as recent only
                // if it carries the current timestamp.
                if (value.TotalMilliseconds < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _isRecentThreshold = value;
            }
        }

        [SuppressMessage("ReSharper", "ConvertIfStatementToConditionalTernaryExpression")]
        public TimeSpan Timeout
        {
            get => _timeout;
            set
            {
                if (value.TotalMilliseconds < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _timeout = value;
            }
        }
    }
}
