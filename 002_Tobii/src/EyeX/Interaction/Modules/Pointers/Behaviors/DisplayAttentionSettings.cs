/*
 * Holds the tuning values for display attention. DisplayAttentionModel reads IsRecentThreshold and
 * Timeout, and passes the same instance to the direction algorithm factory. The range-checked
 * setters throw ArgumentOutOfRangeException outside their bounds, while the defaults are assigned
 * to the fields directly.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    public class DisplayAttentionSettings
    {
        public const double ValidMaxRotationDegrees = 180.0;
        public const double ValidMaxRotationRad = Math.PI;

        /// <summary>
        /// Defaults: samples older than 800 ms count as stale, and attention is cleared after 3000
        /// ms without a successful evaluation.
        /// </summary>
        private TimeSpan _isRecentThreshold = TimeSpan.FromMilliseconds(800);
        private TimeSpan _timeout = TimeSpan.FromMilliseconds(3000);
        private double _returnThresholdAngleDegrees = 20;
        private double _thresholdAngleDegrees = 25;
        private double _enterScale = 0.33;
        private double _exitScale = 1.33;
        private double _centerScale = 0.5;
        private Vector2 _rayCastScale = new Vector2(1, 2.4);
        private Vector2 _rayCastHysteresis = new Vector2(0.5, 0.2);

        public DisplayAttentionSettings()
        {
            Algorithm = DisplayAttentionAlgorithm.RayCast;
        }

        /// <summary>
        /// Both angle properties accept 0 to 180 degrees inclusive; neither setter checks one angle
        /// against the other.
        /// </summary>
        public double ThresholdAngleDegrees
        {
            get { return _thresholdAngleDegrees; }
            set
            {
                if (value < 0 || value > ValidMaxRotationDegrees)
                {
                    throw new ArgumentOutOfRangeException();
                }

                _thresholdAngleDegrees = value;
            }
        }

        public double ReturnThresholdAngleDegrees
        {
            get { return _returnThresholdAngleDegrees; }
            set
            {
                if (value < 0 || value > ValidMaxRotationDegrees)
                {
                    throw new ArgumentOutOfRangeException();
                }

                _returnThresholdAngleDegrees = value;
            }
        }

        public DisplayAttentionAlgorithm Algorithm { get; set; }

        #region algorithm tuning

        /// <summary>
        /// EnterScale is limited to 0..1 and ExitScale must be at least 1, so an enter value can
        /// never exceed an exit value.
        /// </summary>
        public double EnterScale
        {
            get { return _enterScale; }
            set
            {
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException();
                }

                _enterScale = value;
            }
        }

        public double ExitScale
        {
            get { return _exitScale; }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException();
                }

                _exitScale = value;
            }
        }

        /// <summary>
        /// Only negative values are rejected; there is no upper bound.
        /// </summary>
        public double CenterScale
        {
            get { return _centerScale; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }

                _centerScale = value;
            }
        }

        public Vector2 RayCastScale
        {
            get { return _rayCastScale; }
            set
            {
                if (value.X < 0 || value.Y < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }

                _rayCastScale = value;
            }
        }

        public Vector2 RayCastHysteresis
        {
            get { return _rayCastHysteresis; }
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
        /// A band of scale minus to plus hysteresis on each axis: with the defaults X spans 0.5 to
        /// 1.5 and Y spans 2.2 to 2.6. Scale and hysteresis are checked separately, so a hysteresis
        /// larger than the scale gives a band starting below zero.
        /// </summary>
        public Interval RayCastScaleIntervalX =>
            new Interval(_rayCastScale.X - _rayCastHysteresis.X, _rayCastScale.X + _rayCastHysteresis.X);

        public Interval RayCastScaleIntervalY =>
            new Interval(_rayCastScale.Y - _rayCastHysteresis.Y, _rayCastScale.Y + _rayCastHysteresis.Y);

        #endregion algorithm tuning

        #region time settings

        /// <summary>
        /// Zero is accepted; with it a sample counts as recent only while the clock still reads the
        /// time it was stored.
        /// </summary>
        public TimeSpan IsRecentThreshold
        {
            get { return _isRecentThreshold; }
            set
            {
                if (value.TotalMilliseconds < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }

                _isRecentThreshold = value;
            }
        }

        public TimeSpan Timeout
        {
            get { return _timeout; }
            set
            {
                if (value.TotalMilliseconds < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }

                _timeout = value;
            }
        }

        #endregion time settings
    }
}
