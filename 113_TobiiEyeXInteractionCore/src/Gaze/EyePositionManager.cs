/*
 * Relays eye-position samples from an EyePositionDataProvider to subscribers. While alternating is
 * allowed, it also tallies how often each eye was reported. When the first handler subscribes, the
 * data stream is enabled and the tallies are zeroed; when the last one leaves, the stream is
 * disabled, both under a lock. HasTheLeftEyeMoreHistoricalData reports the eye preference derived
 * from the tallies, which is only recomputed when they are scaled down.
 */
namespace Tobii.EyeX.Interaction.Core.Gaze
{
    using System;

    using Client.Foundation.Streaming;

    using Common;

    using Framework;

    public class EyePositionManager : DisposableBase, IEyePositionManager
    {
        private readonly EyePositionDataProvider _eyePositionDataProvider;

        private readonly object _lock = new object();

        /// <summary>
        /// Once either counter passes the limit below, both counters are multiplied by this factor,
        /// with the result truncated to uint.
        /// </summary>
        private const double EyeCountReduceFactor = 0.1;
        private const uint EyeCountReductionLimit = 100;

        private event EventHandler<TimestampedEyePosition> _newEyePosition;

        /// <summary>
        /// Stays left until the first rescale, because the preference is only recomputed there.
        /// </summary>
        private bool _useLeftEye = true;

        private uint _leftEyeCount;

        private uint _rightEyeCount;

        private bool _allowAlternatingEye = true;

        public EyePositionManager(Client.Foundation.IGlobalInteractorManager globalInteractorManager)
        {
			_eyePositionDataProvider = new EyePositionDataProvider(globalInteractorManager);
        }

        private void OnData(object sender, StreamingDataEventArgs<TimestampedEyePosition> e)
        {
            if (_allowAlternatingEye)
            {
                if (e.Data.Data.HasLeftEyePosition)
                {
                    _leftEyeCount++;
                }
                if (e.Data.Data.HasRightEyePosition)
                {
                    _rightEyeCount++;
                }

                if (Math.Max(_leftEyeCount, _rightEyeCount) > EyeCountReductionLimit)
                {
                    // When either counter grow too big, scale them so that they stay in bounds
                    // but the ratio between them remains unchanged
                    _leftEyeCount = (uint)(_leftEyeCount * EyeCountReduceFactor);
                    _rightEyeCount = (uint)(_rightEyeCount * EyeCountReduceFactor);
                    // Example: counts of 101 and 60 become 10 and 6, so left is preferred; 101 and
                    // 101 become 10 and 10, and the strict comparison picks the right eye.
                    _useLeftEye = _leftEyeCount > _rightEyeCount;
                }
            }

            // Copying to a local keeps the handler from turning null between the check and the
            // call if the last subscriber leaves on another thread.
            var handler = _newEyePosition;
            if (handler != null)
            {
                handler(sender, e.Data);
            }
        }

        public event EventHandler<TimestampedEyePosition> NewEyePosition
        {
            add
            {
                lock (_lock)
                {
                    if (_newEyePosition == null)
                    {
                        _eyePositionDataProvider.Data += OnData;
                        _eyePositionDataProvider.IsDataStreamEnabled = true;

                        // Each new first subscriber starts from zero counts, but _useLeftEye keeps
                        // its last value until the next rescale.
                        InitializeEyeCounting();
                    }

                    _newEyePosition += value;
                }
            }

            remove
            {
                lock (_lock)
                {
                    _newEyePosition -= value;

                    if (_newEyePosition == null)
                    {
                        _eyePositionDataProvider.Data -= OnData;
                        _eyePositionDataProvider.IsDataStreamEnabled = false;
                    }
                }
            }
        }

        public bool HasTheLeftEyeMoreHistoricalData()
        {
            return _useLeftEye;
        }

        /// <summary>
        /// When false, the counters and preference freeze while samples are still forwarded.
        /// </summary>
        public void AllowAlternatingEye(bool value)
        {
            _allowAlternatingEye = value;
        }

        protected override void DisposeManagedResources()
        {
            _eyePositionDataProvider.Dispose();
        }

        private void InitializeEyeCounting()
        {
            _leftEyeCount = 0;
            _rightEyeCount = 0;
        }
    }

}
