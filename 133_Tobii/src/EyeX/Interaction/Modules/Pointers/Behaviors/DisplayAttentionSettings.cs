/*
 * Holds the tunable values for display attention: recency and timeout windows, angle thresholds,
 * enter, exit and center scales, and the ray-cast scale with its hysteresis. Defaults come from
 * the field initializers. Each validating setter rejects out-of-range input with
 * ArgumentOutOfRangeException and keeps the old value. DisplayAttentionModel creates one instance,
 * hands it to the direction algorithm factory and reads IsRecentThreshold and Timeout itself, so
 * both parts read the same object.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    public class DisplayAttentionSettings
    {
        public const double ValidMaxRotationDegrees = 180.0;
        /// <summary>
        /// Both constants state the same limit, one in degrees and one in radians; the angle
        /// setters check against the degree form.
        /// </summary>
        public const double ValidMaxRotationRad = Math.PI;

        /// <summary>
        /// Head samples older than this count as stale in DisplayAttentionModel. This is also how
        /// far its timestamps are backdated on reset.
        /// </summary>
        private TimeSpan _isRecentThreshold = TimeSpan.FromMilliseconds(800);
        /// <summary>
        /// Time without a successful evaluation before DisplayAttentionModel clears a held
        /// attention screen.
        /// </summary>
        private TimeSpan _timeout = TimeSpan.FromMilliseconds(3000.0);

        private double _returnThresholdAngleDegrees = 20.0;
        private double _thresholdAngleDegrees = 25.0;

        private double _enterScale = 0.33;
        private double _exitScale = 1.33;
        private double _centerScale = 0.5;

        private Vector2 _rayCastScale = new Vector2(1.0, 2.4);
        private Vector2 _rayCastHysteresis = new Vector2(0.5, 0.2);

        public DisplayAttentionSettings()
        {
            Algorithm = DisplayAttentionAlgorithm.RayCast;
        }

        public double ThresholdAngleDegrees
        {
            get
            {
                return _thresholdAngleDegrees;
            }
            set
            {
                // Accepts 0 to 180 degrees inclusive; ReturnThresholdAngleDegrees below uses the
                // same range.
                if (value < 0.0 || value > ValidMaxRotationDegrees)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _thresholdAngleDegrees = value;
            }
        }

        public double ReturnThresholdAngleDegrees
        {
            get
            {
                return _returnThresholdAngleDegrees;
            }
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

        public double EnterScale
        {
            get
            {
                return _enterScale;
            }
            set
            {
                // EnterScale is confined to 0 through 1 and ExitScale to at least 1, so EnterScale
                // can never exceed ExitScale.
                if (value < 0.0 || value > 1.0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _enterScale = value;
            }
        }

        public double ExitScale
        {
            get
            {
                return _exitScale;
            }
            set
            {
                if (value < 1.0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _exitScale = value;
            }
        }

        public double CenterScale
        {
            get
            {
                return _centerScale;
            }
            set
            {
                // Zero is allowed; there is no upper bound.
                if (value < 0.0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _centerScale = value;
            }
        }

        public Vector2 RayCastScale
        {
            get
            {
                return _rayCastScale;
            }
            set
            {
                // Each component is checked on its own. The same rule applies to
                // RayCastHysteresis.
                if (value.X < 0.0 || value.Y < 0.0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _rayCastScale = value;
            }
        }

        public Vector2 RayCastHysteresis
        {
            get
            {
                return _rayCastHysteresis;
            }
            set
            {
                if (value.X < 0.0 || value.Y < 0.0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _rayCastHysteresis = value;
            }
        }

        public Interval RayCastScaleIntervalX
        {
            get
            {
                // Built on every read, so it reflects later changes to either vector. With the
                // defaults, X spans 0.5 to 1.5 and the Y interval below spans 2.2 to 2.6.
                return new Interval(_rayCastScale.X - _rayCastHysteresis.X, _rayCastScale.X + _rayCastHysteresis.X);
            }
        }

        public Interval RayCastScaleIntervalY
        {
            get
            {
                return new Interval(_rayCastScale.Y - _rayCastHysteresis.Y, _rayCastScale.Y + _rayCastHysteresis.Y);
            }
        }

        public TimeSpan IsRecentThreshold
        {
            get
            {
                return _isRecentThreshold;
            }
            set
            {
                // Zero is allowed. With zero, DisplayAttentionModel treats a sample as recent only
                // when it is read at the same instant it was stored.
                if (value.TotalMilliseconds < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _isRecentThreshold = value;
            }
        }

        public TimeSpan Timeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                // Zero is allowed. With zero, the first evaluation that finds invalid or stale
                // input clears a held attention screen.
                if (value.TotalMilliseconds < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _timeout = value;
            }
        }
    }
}
