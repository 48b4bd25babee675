/*
 * Decides whether enough gaze samples arrive within a sliding window of seconds before a timeout
 * expires. Callers feed samples through HandleGazePoint or HandleGazeData, which add to counters
 * in the bucket for the current second. Validate starts a one-second timer and returns a task.
 * Each tick moves on to the next bucket and, once a full window exists, sums the most recent
 * SampleTimeSeconds buckets and compares the total with RequiredSamples. The task completes with a
 * pass, a timeout failure or a cancellation failure, and the message lists the per-second counts;
 * timer, bucket index and task source are shared under one lock.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Tobii.Tech.NETCommon.Mathematics;
using Timer = System.Timers.Timer;

namespace Tobii.EyeX.Troubleshoot.Scanning.Helpers.GazeValidation
{
    public class GazePointValidator : IDisposable
    {
        private const int DefaulTimeoutSeconds = 7;
        private const int DefaultRequiredSamples = 60;
        private const int DefaultSampleTimeSeconds = 3;
        /// <summary>
        /// One counter per second of the timeout, indexed by _currentIndex. Only this array decides
        /// the pass; the one-eye arrays below only feed the report.
        /// </summary>
        private readonly int[] _numberOfValidGazeDataPointsPerSecond;
        private readonly int[] _numberOfOnlyLeftGazeDataPointsPerSecond;
        private readonly int[] _numberOfOnlyRightGazeDataPointsPerSecond;
        private readonly object _lockObject = new object();

        private Timer _timer;
        private DateTime _startTime;
        private int _currentIndex;
        private CancellationToken _cancellationToken;
        /// <summary>
        /// Completed by HandleValidationDone; Validate replaces it, so each call returns its own
        /// task.
        /// </summary>
        private TaskCompletionSource<GazePointValidationResult> _tcs;

        /// <summary>
        /// Array lengths equal validationTimeoutSeconds, and the index and window logic assumes
        /// sampleTimeSeconds is no larger than that.
        /// </summary>
        public GazePointValidator(int requiredSamples = DefaultRequiredSamples, int sampleTimeSeconds = DefaultSampleTimeSeconds, int validationTimeoutSeconds = DefaulTimeoutSeconds)
        {
            RequiredSamples = requiredSamples;
            SampleTimeSeconds = sampleTimeSeconds;
            ValidationTimeoutSeconds = validationTimeoutSeconds;

            _numberOfValidGazeDataPointsPerSecond = new int[ValidationTimeoutSeconds];
            _numberOfOnlyLeftGazeDataPointsPerSecond = new int[ValidationTimeoutSeconds];
            _numberOfOnlyRightGazeDataPointsPerSecond = new int[ValidationTimeoutSeconds];

            _currentIndex = 0;
        }

        public int RequiredSamples { get; }

        public int SampleTimeSeconds { get; }

        public int ValidationTimeoutSeconds { get; }

        /// <summary>
        /// A zero vector counts as no gaze; any other point counts as one valid sample for the
        /// current second.
        /// </summary>
        public void HandleGazePoint(Vector2 gazePoint)
        {
            if (gazePoint != Vector2.Zero)
            {
                _numberOfValidGazeDataPointsPerSecond[_currentIndex]++;
            }
        }

        /// <summary>
        /// Sorts a sample by which eyes are non-zero. Both eyes go to the valid bucket that decides
        /// the pass, one eye goes to its own diagnostic bucket, and neither is ignored; the right
        /// eye is the first parameter.
        /// </summary>
        public void HandleGazeData(Vector2 gazeDataRight, Vector2 gazeDataLeft)
        {
            if (gazeDataLeft != Vector2.Zero && gazeDataRight != Vector2.Zero)
            {
                _numberOfValidGazeDataPointsPerSecond[_currentIndex]++;
            }
            else if (gazeDataLeft != Vector2.Zero)
            { 
                _numberOfOnlyLeftGazeDataPointsPerSecond[_currentIndex]++;
            }            
            else if (gazeDataRight != Vector2.Zero)
            {
                _numberOfOnlyRightGazeDataPointsPerSecond[_currentIndex]++;
            }
        }

        public Task<GazePointValidationResult> Validate(CancellationToken cancellationToken)
        {
            try
            {
                lock (_lockObject)
                {
                    // The token is only checked on timer ticks, so an abort is reported up to
                    // about one second after it is signalled.
                    _cancellationToken = cancellationToken;
                    _tcs = new TaskCompletionSource<GazePointValidationResult>();
                    // Any timer from an earlier run is detached before the counters reset, so its
                    // ticks cannot advance the new run's index.
                    DisposeTimer();
                    ResetCounters();
                    // System.Timers.Timer repeats by default, so ticks keep arriving every second
                    // until DisposeTimer stops it.
                    _timer = new Timer() { Interval = 1000 };
                    _timer.Elapsed += TimerOnTick;
                    _startTime = DateTime.Now;
                    _timer.Start();
                    return _tcs.Task;
                }
            }
            catch (Exception e)
            {
                return Task.FromResult(new GazePointValidationResult(false, $"Failed to start validation with exception {e}"));
            }
        }

        private void TimerOnTick(object sender, EventArgs eventArgs)
        {
            lock (_lockObject)
            {
                if (_timer == null)
                {
                    return;
                }

                if (_cancellationToken.IsCancellationRequested)
                {
                    HandleValidationDone(false, "Validation was aborted");
                    return;
                }
                
                // Trace with the defaults 60, 3 and 7: the ticks at about 1 s and 2 s only move
                // the index to 1 and then 2, and the first evaluation comes on the third tick,
                // with buckets 0 to 2 filled.
                if (_currentIndex < SampleTimeSeconds - 1)
                {
                    _currentIndex++;
                    _timer.Start();
                    return;
                }
                
                // Skip starts at the oldest second of the window. Buckets after _currentIndex are
                // still zero from ResetCounters, so the sum covers only the last SampleTimeSeconds
                // seconds; for example, index 4 with a 3-second window sums buckets 2, 3 and 4.
                var sum = _numberOfValidGazeDataPointsPerSecond.Skip(_currentIndex - (SampleTimeSeconds - 1)).Sum();
                if ( sum >= RequiredSamples)
                {
                    HandleValidationDone(true, $"Valid gaze point during sample time = {sum}");
                    return;
                }

                // With a 7-second timeout the last evaluated bucket is index 6, so failure is
                // declared about seven seconds after Validate.
                if (_currentIndex == ValidationTimeoutSeconds - 1 )
                {
                    HandleValidationDone(false, "Not enough gaze points per sample time within timeout");
                    return;
                }

                _currentIndex++;
                _timer.Start();
            }
        }

        private void HandleValidationDone(bool passed, string logMessage)
        {
            // Detaching the timer first means that ticks already queued see a null _timer and
            // return without touching the finished run.
            DisposeTimer();

            var validationTime = DateTime.Now - _startTime;
            // Formats with one or two decimals in invariant culture, so 3.04217 s prints as 3.04
            // and 7 s prints as 7.0.
            var validationTimeFormatted = validationTime.TotalSeconds.ToString("0.0#", CultureInfo.InvariantCulture);
            var validationPassedResultString = passed ? "passed" : "failed";
            var sb = new StringBuilder();
            sb.AppendLine($"Gaze point validator {validationPassedResultString}. {logMessage}. Validation time {validationTimeFormatted}s");
            // Reports every bucket up to and including the one just evaluated.
            for (var i = 0; i <= _currentIndex; i++)
            {
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Collected gaze data for interval (second) {0}: Gaze points with both eyes = {1}, Left only gaze points {2}, Right only gaze points {3}",
                    i, _numberOfValidGazeDataPointsPerSecond[i], _numberOfOnlyLeftGazeDataPointsPerSecond[i], _numberOfOnlyRightGazeDataPointsPerSecond[i]));
            }

            // If the task is already completed, TrySetResult leaves it unchanged instead of
            // throwing.
            _tcs.TrySetResult(new GazePointValidationResult(passed, sb.ToString()));
        }

        private void ResetCounters()
        {
            _currentIndex = 0;
            for (var i = 0; i < ValidationTimeoutSeconds; i++)
            {
                _numberOfValidGazeDataPointsPerSecond[i] = 0;
                _numberOfOnlyRightGazeDataPointsPerSecond[i] = 0;
                _numberOfOnlyLeftGazeDataPointsPerSecond[i] = 0;
            }
        }

        private void DisposeTimer()
        {
            // Monitor locks are re-entrant, so calling this from Validate or HandleValidationDone
            // while they hold the lock does not deadlock.
            lock (_lockObject)
            {
                if (_timer == null)
                {
                    return;
                }
                _timer.Elapsed -= TimerOnTick;
                _timer.Stop();
                _timer = null;
            }
        }

        public void Dispose()
        {
            DisposeTimer();
        }
    }
}
