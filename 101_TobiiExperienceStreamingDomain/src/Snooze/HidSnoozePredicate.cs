using System;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Features;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedPresence;
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Experience.Streaming.Domain.Snooze
{
    /// <summary>
    /// Snoozes the privacy blur for SnoozeDuration when keyboard or mouse input ends a blur within
    /// SnoozeTimeout of its start: the user is at the computer and the tracker failed to see them,
    /// so the blur is held off instead of coming back. It watches only while started (the screen
    /// is blurred). Input while face id sees a face it does not recognize never snoozes, and such
    /// a face ends a running snooze. Snooze(duration) snoozes at once.
    /// </summary>
    internal sealed class HidSnoozePredicate : IHidAndFaceSnoozePredicate
    {
        private readonly object _lock = new object();
        private readonly ITimeProvider _timeProvider;
        private readonly ThrottledInvoker _snoozeEndInvoker;
        private SnoozeSettings _settings;
        private FaceIdStatus _faceIdStatus = FaceIdStatus.Recognized;
        private DateTime? _blurredSince;
        private bool _isSnoozed;

        public event AsyncEventHandler<bool> SnoozedChanged;

        public HidSnoozePredicate(ITimerFactory timerFactory, SnoozeSettings settings)
        {
            _timeProvider = timerFactory.TimeProvider;
            _snoozeEndInvoker = new ThrottledInvoker(timerFactory);
            _settings = new SnoozeSettings(settings);
        }

        public bool IsSnoozed
        {
            get { lock (_lock) return _isSnoozed; }
        }

        public void Start()
        {
            lock (_lock) _blurredSince = _timeProvider.UtcNow;
        }

        public void Stop()
        {
            lock (_lock) _blurredSince = null;
        }

        public void UpdateSettings(SnoozeSettings settings)
        {
            lock (_lock) _settings = new SnoozeSettings(settings);
        }

        public async Task Snooze(TimeSpan snoozeDuration)
        {
            this.LogDebug($"Snoozing for {snoozeDuration}");
            _snoozeEndInvoker.Trigger(() => SetSnoozed(false).Forget(), snoozeDuration);
            await SetSnoozed(true);
        }

        public async Task Process(FaceIdStatus faceIdStatus)
        {
            lock (_lock) _faceIdStatus = faceIdStatus;
            if (faceIdStatus.IsNotRecognized())
            {
                await SetSnoozed(false);
            }
        }

        public async Task Process(AggregatedPresenceData aggregatedPresenceData)
        {
            TimeSpan snoozeDuration;
            lock (_lock)
            {
                var hidInput = aggregatedPresenceData.GenericStatus == GenericStatus.Present
                               && aggregatedPresenceData.Providers != null
                               && aggregatedPresenceData.Providers.Contains(PresenceProviderType.Hid);
                if (_blurredSince == null || _isSnoozed || !hidInput || _faceIdStatus.IsNotRecognized()
                    || _timeProvider.UtcNow - _blurredSince.Value > _settings.SnoozeTimeout)
                {
                    return;
                }

                _blurredSince = null;
                snoozeDuration = _settings.SnoozeDuration;
            }

            await Snooze(snoozeDuration);
        }

        private async Task SetSnoozed(bool snoozed)
        {
            lock (_lock)
            {
                if (_isSnoozed == snoozed)
                {
                    return;
                }
                _isSnoozed = snoozed;
            }
            if (!snoozed)
            {
                _snoozeEndInvoker.Reset();
            }

            var handler = SnoozedChanged;
            if (handler != null)
            {
                await handler.InvokeAsync(this, snoozed);
            }
        }

        public void Dispose()
        {
            _snoozeEndInvoker.Reset();
        }
    }
}
