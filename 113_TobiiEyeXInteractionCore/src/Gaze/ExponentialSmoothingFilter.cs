/*
 * Smooths raw gaze points with an exponential moving average whose weight, alpha, adapts to
 * fixations and to jumps. Subscribing to NewFilteredGazePoint hooks the gaze manager and the
 * slow-fixation manager on the first subscriber and unhooks them when the last one leaves.
 * Fixation Begin and End events set a flag that OnNewGazePoint reads. While fixating, alpha
 * shrinks with each sample so the output settles; otherwise it resets to MaxExp so the output
 * follows the eye. The distance from the previous filtered point to the new sample can then
 * override alpha near or past CutDistance.
 */
namespace Tobii.EyeX.Interaction.Core.Gaze
{
    using System;

    using Client;

    using Common;
    using Common.Timing;

    using Extensions;

    using Foundation;

    using Framework;

    using Tobii.Tech.NETCommon.Mathematics;

    public class ExponentialSmoothingFilter
    {
        /// <summary>
        /// Bounds for alpha; a higher alpha gives the newest sample more weight in the blend.
        /// </summary>
        private double minExp = 0.001;
        private double maxExp = 0.4;
        /// <summary>
        /// With the default of 0, any sample that is not exactly on the last filtered point exceeds
        /// the cut and forces alpha to maxExp.
        /// </summary>
        private double cutDistance = 0;
        /// <summary>
        /// Applied to the squared cut distance, so 0.9 here marks roughly 0.95 of the distance
        /// itself.
        /// </summary>
        private double degradingDistanceInProcent = 0.9;
        private double degradingSpeedInProcent = 0.2;
        private double incrementalSpeedWhileFixating = 0.2;
        private bool _gazeIsFixating = false;
        /// <summary>
        /// Kept between samples so the decay while fixating compounds from one sample to the next.
        /// </summary>
        private double alpha;

        private readonly IGazeManager _gazeManager;
        private readonly ISlowFixationManager _slowFixationManager;

        private EventHandler<ITimestampedVector2> _newFilteredGazePoint;

        private const int QueueSize = 30;

        private readonly ConcurrentCircularQueue<double, Vector2> _previouseFixations =
            new ConcurrentCircularQueue<double, Vector2>(QueueSize);

        private Vector2 _previousExponentialFiltered = Vector2.Zero;
        private Vector2 _currentExponentialFiltered = Vector2.Zero;

        public double MinExp
        {
            get
            {
                return this.minExp;
            }

            set
            {
                this.minExp = value;
            }
        }

        public double MaxExp
        {
            get
            {
                return this.maxExp;
            }

            set
            {
                this.maxExp = value;
            }
        }

        public double CutDistance
        {
            get
            {
                return this.cutDistance;
            }

            set
            {
                this.cutDistance = value;
            }
        }

        public double DegradingDistanceInProcent
        {
            get
            {
                return this.degradingDistanceInProcent;
            }

            set
            {
                this.degradingDistanceInProcent = value;
            }
        }

        public double DegradingSpeedInProcent
        {
            get
            {
                return this.degradingSpeedInProcent;
            }

            set
            {
                this.degradingSpeedInProcent = value;
            }
        }

        public double IncrementalSpeedWhileFixating
        {
            get
            {
                return this.incrementalSpeedWhileFixating;
            }

            set
            {
                this.incrementalSpeedWhileFixating = value;
            }
        }

        /// <summary>
        /// The first add subscribes to the upstream sources and removing the last handler
        /// unsubscribes, so no filtering runs without listeners.
        /// </summary>
        public event EventHandler<ITimestampedVector2> NewFilteredGazePoint
        {
            add
            {
                if (_newFilteredGazePoint == null)
                {
                    _gazeManager.NewGazeData += OnNewGazePoint;
                    _slowFixationManager.NewSlowFixation += OnNewSlowFixationData;
                }

                _newFilteredGazePoint += value;
            }

            remove
            {
                _newFilteredGazePoint -= value;

                if (_newFilteredGazePoint == null)
                {
                    _gazeManager.NewGazeData -= OnNewGazePoint;
                    _slowFixationManager.NewSlowFixation -= OnNewSlowFixationData;
                }
            }
        }

        public ExponentialSmoothingFilter(IGazeManager gazeManager, ISlowFixationManager slowFixationManager)
        {
            _gazeManager = gazeManager;
            _slowFixationManager = slowFixationManager;

            alpha = maxExp;
        }

        public void OnNewGazePoint(ITimestampedVector2 newData)
        {
            // The last output feeds both the distance test and the blend below.
            _previousExponentialFiltered = _currentExponentialFiltered;

            if (_gazeIsFixating)
            {
                // Decays geometrically. With alpha 0.4 and a speed of 0.2, successive fixating
                // samples give 0.32, 0.256 and 0.2048, continuing until the clamp holds it at
                // MinExp.
                alpha -= alpha * incrementalSpeedWhileFixating;
            }
            else
            {
                alpha = maxExp;
            }

            alpha = MathHelper.Clamp(alpha, minExp, maxExp);

            var es = newData.Vector2.ToNewVector2();
            var d0 = _previousExponentialFiltered;
            var ss = Vector2.DistanceSquared(es, d0);
            var cutDistanceSquared = cutDistance * cutDistance;

            // Squared values are compared to avoid a square root. With CutDistance 10, a jump of
            // 11 (121 > 100) restores maxExp. A move of 9.6 (92.16 > 90) sets alpha to 0.4 × 0.2 =
            // 0.08. Anything shorter keeps the fixation-derived alpha. These overrides come after
            // the clamp.
            if (ss > cutDistanceSquared)
            {
                alpha = maxExp;
            }
            else if(ss > cutDistanceSquared * degradingDistanceInProcent)
            {
                alpha = maxExp * degradingSpeedInProcent;
            }

            // Blends the current raw sample into the previous filtered value.
            _currentExponentialFiltered = (alpha * es) +
                                          ((1d - alpha) * _previousExponentialFiltered);

            if (_newFilteredGazePoint != null)
            {
                // The filtered point keeps the raw sample's timestamp.
                _newFilteredGazePoint(
                    this,
                    new TimestampedVector2(_currentExponentialFiltered.ToOldVector2(), newData.Timestamp));
            }
        }

        private void OnNewSlowFixationData(FixationDataEventParams newData)
        {
            // Fixation events are ignored while nobody listens, so the flag and queue only change
            // while filtering is active.
            if (_newFilteredGazePoint == null)
            {
                return;
            }

            _previouseFixations.Enqueue(newData.Timestamp, new Vector2(newData.X, newData.Y));

            // Data events keep the current state; only Begin and End change whether gaze samples
            // decay alpha.
            switch (newData.EventType)
            {
                case FixationDataEventType.Begin:
                    _gazeIsFixating = true;
                    break;
                case FixationDataEventType.Data:
                    break;
                case FixationDataEventType.End:
                    _gazeIsFixating = false;
                    break;
            }
        }
    }
}
