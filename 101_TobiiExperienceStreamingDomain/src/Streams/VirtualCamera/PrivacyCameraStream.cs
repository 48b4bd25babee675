/*
 * Forwards virtual camera frames and replaces them with a privacy background image while nobody is
 * present. Presence messages drive a privacy flag: an absence that outlasts the configured timeout
 * turns it on, either at once or through a throttled delayed call, and starts a fade toward the
 * privacy image. Presence requests a fade back, which begins on the next camera frame. Camera
 * frames are consumed only while the output has receivers, and the camera endpoint is detached
 * once the fade-in completes, until presence returns. Availability and settings arrive on their
 * own endpoints and decide the availability published to receivers.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Threading;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Domain.Features;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedPresence;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Experience.Streaming.Domain.Streams.VirtualCamera
{
    internal class PrivacyCameraStream : IAvailabilityStream<VirtualCameraData>
    {
        private readonly IAvailabilityStream<VirtualCameraData> _cameraStream;
        private readonly IAvailabilityStream<IGenericPresenceData> _aggregatedPresenceStream;
        private readonly InboundEndpoint<IGenericPresenceData> _presenceEndpoint;
        private readonly InboundEndpoint<VirtualCameraData> _virtualCameraDataEndpoint;
        private readonly IOutboundEndpoint<VirtualCameraData> _outboundEndpoint;
        private readonly OutboundEndpoint<Availability> _outboundAvailability;
        private readonly InboundEndpoint<Availability> _availabilityEndpoint;
        /// <summary>
        /// True from activation until the fade-out back to the live image completes, so it also
        /// covers both fade phases and not only the time the privacy image is fully shown.
        /// </summary>
        private bool _privacyMode;
        /// <summary>
        /// Background frame sent in privacy mode; it is rebuilt on every settings message after the
        /// old buffer is disposed, and it stays null when the factory cannot create it.
        /// </summary>
        private VirtualCameraData _privacyCameraData;
        private VirtualCameraPrivacyScreenSettings _privacyScreenSettings;
        private readonly ICameraImageFactory _cameraImageFactory;
        private readonly ITimerFactory _timerFactory;
        private readonly IImageModification _imageModification;
        /// <summary>
        /// Delays activation until the absence timeout has passed; it is reset on presence and
        /// stopped in Stop.
        /// </summary>
        private readonly ThrottledInvoker _delayedTimerInvoker;
        private bool _isStarted;
        /// <summary>
        /// Set at construction as well, so the first absence timeout is counted from the moment the
        /// stream is created.
        /// </summary>
        private DateTime _lastPresentTime;
        private AnimatedImageProcessing _fadeAnimation;
        /// <summary>
        /// Raised when presence returns; the fade-out itself is created lazily on the next frame,
        /// because frames may only resume after the camera endpoint is reattached.
        /// </summary>
        private bool _startFadeOutAnimation;

        public IPublisher<VirtualCameraData> Publisher => _outboundEndpoint;

        public IPublisher<Availability> AvailabilityPublisher => _outboundAvailability;

        public Availability Availability { get; private set; } = new Availability(false);

        public PrivacyCameraStream(
            IAvailabilityStream<VirtualCameraData> cameraStream,
            IAvailabilityStream<IGenericPresenceData> aggregatedPresenceStream,
            IStream<VirtualCameraPrivacyScreenSettings> settingsStream, [NotNull] Messaging.Execution.IExecutor executor,
            Messaging.Execution.IExecutor availabilityExecutor,
            Messaging.Execution.IExecutor settingsExecutor,
            ICameraImageFactory cameraImageFactory,
            ITimerFactory timerFactory,
            IImageModification imageModification)
        {
            _cameraStream = cameraStream;
            _aggregatedPresenceStream = aggregatedPresenceStream;
            _cameraImageFactory = cameraImageFactory;
            _timerFactory = timerFactory;
            _imageModification = imageModification;
            _delayedTimerInvoker = new ThrottledInvoker(timerFactory);

            _availabilityEndpoint = new InboundEndpoint<Availability>(availabilityExecutor,
                HandleAvailability);
            // Presence and camera frames share one executor, while availability and settings each
            // get their own.
            _presenceEndpoint = new InboundEndpoint<IGenericPresenceData>(executor, HandleMessage);
            _virtualCameraDataEndpoint = new InboundEndpoint<VirtualCameraData>(executor, HandleMessage);
            _outboundEndpoint = new OutboundEndpoint<VirtualCameraData>();

            // Upstream camera and presence are consumed only between the first receiver attaching
            // and the last one detaching.
            _outboundEndpoint.OnFirstReceiverAttached += async (sender, args) => { await Start(); };
            _outboundEndpoint.OnLastReceiverDetached += (sender, args) => { Stop(); };


            _outboundAvailability = new OutboundEndpoint<Availability>();
            // Every receiver, first or later, gets the current availability as soon as it
            // attaches.
            _outboundAvailability.OnFirstReceiverAttached +=
                async (sender, receiver) => { await receiver.Send(Availability); };
            _outboundAvailability.OnSubsequentReceiverAttached += async (_, receiver) =>
            {
                await receiver.Send(Availability);
            };

            var settingsEndpoint = new InboundEndpoint<VirtualCameraPrivacyScreenSettings>(settingsExecutor,
                HandleMessage);
            // Settings stay subscribed for the object's whole lifetime, unlike camera and presence
            // data, which follow Start and Stop.
            settingsStream.Publisher.Attach(settingsEndpoint);

            SetupAvailability();
            _lastPresentTime = _timerFactory.TimeProvider.UtcNow;
        }

        private async Task SetupAvailability()
        {
            SetAvailability();

            await _cameraStream.AvailabilityPublisher.Attach(_availabilityEndpoint);
            await _aggregatedPresenceStream.AvailabilityPublisher.Attach(_availabilityEndpoint);
        }

        private void SetAvailability()
        {
            // Until the first settings message arrives, availability keeps its initial value of
            // false.
            if (_privacyScreenSettings == null)
                return;

            // With privacy enabled both upstreams must be available; for example, camera available
            // and presence unavailable gives false. With privacy disabled only the camera counts.
            var availability = _privacyScreenSettings.Enabled
                ? _cameraStream.Availability.Available && _aggregatedPresenceStream.Availability.Available
                : _cameraStream.Availability.Available;

            // Publishes only on a change, so repeated upstream notifications do not resend the
            // same state.
            if (availability == Availability.Available)
                return;

            Availability = new Availability(availability);
            _outboundAvailability.Send(Availability);
        }

        private async Task HandleAvailability([CanBeNull] Availability availability)
        {
            // The argument is ignored; the state is recomputed from both upstream Availability
            // properties.
            SetAvailability();

            await Task.CompletedTask;
        }

        private async Task Start()
        {
            this.LogDebug("Starting privacy camera stream");
            _isStarted = true;
            // Each start begins with live frames, whatever privacy state the previous run left
            // behind.
            _privacyMode = false;
            await _cameraStream.Publisher.Attach(_virtualCameraDataEndpoint);
            await _aggregatedPresenceStream.Publisher.Attach(_presenceEndpoint);
        }

        private void Stop()
        {
            this.LogDebug("Stopping privacy camera stream");
            _delayedTimerInvoker.TryStop();
            _cameraStream.Publisher.Detach(_virtualCameraDataEndpoint);
            _aggregatedPresenceStream.Publisher.Detach(_presenceEndpoint);
            _isStarted = false;
        }

        private async Task HandleMessage([NotNull] VirtualCameraData virtualCameraData)
        {
            // Frames are dropped while unavailable, which includes the time before the first
            // settings message.
            if (!Availability.Available)
                return;

            // Privacy fading applies only while both the setting and the flag are on; otherwise
            // the frame passes through unchanged.
            if (_privacyScreenSettings.Enabled && _privacyMode)
            {
                await ProcessCameraData(virtualCameraData);
            }
            else
            {
                await SendCameraData(virtualCameraData);
            }
        }

        private async Task ProcessCameraData(VirtualCameraData virtualCameraData)
        {
            // A fade-out requested by DeactivatePrivacyMode starts here from 1 toward 0, reversing
            // any unfinished fade-in.
            if (_startFadeOutAnimation)
            {
                StartFadeAnimation(1.0, 0.0, _privacyScreenSettings.PrivacyScreenFadeOutAnimationDuration);
                _startFadeOutAnimation = false;
            }

            var fadeValue = _fadeAnimation.ComputeValue();


            // A fade-in ends at 1 and a fade-out at 0; any other value means an intermediate
            // blended frame.
            if (_fadeAnimation.IsCompleted && MathHelper.Approximately(fadeValue, 1.0))
            {
                await FinishFadeInAnimation(virtualCameraData);
                return;
            }

            if (_fadeAnimation.IsCompleted && MathHelper.Approximately(fadeValue, 0.0))
            {
                await FinishFadeOutAnimation(virtualCameraData);
                return;
            }

            await AnimateFade(virtualCameraData, (float) fadeValue);
        }

        private async Task FinishFadeOutAnimation(VirtualCameraData virtualCameraData)
        {
            if (_privacyMode)
            {
                _privacyMode = false;
            }

            _fadeAnimation = null;
            await SendCameraData(virtualCameraData);
        }

        private async Task FinishFadeInAnimation(VirtualCameraData virtualCameraData)
        {
            await SendPrivacyImage(virtualCameraData);

            if (_privacyMode)
            {
                // After the privacy image is sent no more camera frames arrive, so the output
                // rests on that image until DeactivatePrivacyMode reattaches the endpoint.
                _cameraStream.Publisher.Detach(_virtualCameraDataEndpoint);
            }

            _fadeAnimation = null;
        }

        private async Task AnimateFade(VirtualCameraData virtualCameraData, float fadeFactor)
        {
            // Without a privacy image the frame is forwarded unblended, whatever the fade factor.
            if (_privacyCameraData?.Data != null)
            {
                virtualCameraData.Data?.Invoke(data =>
                    _privacyCameraData.Data.Invoke(image =>
                        _imageModification.FadeBetweenImages(data, image,
                            virtualCameraData.ImageWidth, virtualCameraData.ImageHeight, fadeFactor)));
            }

            await SendCameraData(virtualCameraData);
        }

        private async Task SendPrivacyImage(VirtualCameraData virtualCameraData)
        {
            // Falls back to the live frame when no privacy image could be created.
            await SendCameraData(_privacyCameraData?.Data == null ? virtualCameraData : _privacyCameraData);
        }

        private async Task SendCameraData(VirtualCameraData virtualCameraData)
        {
            await _outboundEndpoint.Send(virtualCameraData);
        }

        private async Task HandleMessage([NotNull] IGenericPresenceData genericPresenceData)
        {
            // Returns early only when settings are known and privacy is disabled; before settings
            // exist it goes on, and ActivatePrivacyMode then returns on its own.
            if (_privacyScreenSettings != null && !_privacyScreenSettings.Enabled)
            {
                return;
            }

            if (genericPresenceData.GenericStatus == GenericStatus.Present)
            {
                _lastPresentTime = _timerFactory.TimeProvider.UtcNow;
                _delayedTimerInvoker.Reset();

                await DeactivatePrivacyMode();
            }
            else
            {
                ActivatePrivacyMode();
            }
        }

        private void ActivatePrivacyMode()
        {
            if (_privacyMode || _privacyScreenSettings == null)
            {
                return;
            }

            DateTime now = _timerFactory.TimeProvider.UtcNow;
            // Example: last present at t=0s, now t=4s, timeout 10s gives a deadline of 10s, so
            // activation is scheduled after the remaining 6s.
            DateTime lastSeenPresentTimePlusTimeout = _lastPresentTime.Add(_privacyScreenSettings.ActivateTimeout);

            if (lastSeenPresentTimePlusTimeout > now) // Timeout not reached
            {
                this.LogDebug(
                    $"Activating timeout is not reached: {_privacyScreenSettings.ActivateTimeout}, delayed invoking scheduled.");

                // Only one delayed activation is pending at a time, and further absence messages
                // do not reschedule it.
                if (!_delayedTimerInvoker.IsRunning)
                {
                    _delayedTimerInvoker.Trigger(ActivatePrivacyModeAction,
                        TimeSpan.FromMilliseconds((lastSeenPresentTimePlusTimeout - now).TotalMilliseconds));
                }

                return;
            }

            ActivatePrivacyModeAction();
        }

        private void ActivatePrivacyModeAction()
        {
            _privacyMode = true;
            // Clears any fade-out request that has not yet started so it cannot override the new
            // fade-in.
            _startFadeOutAnimation = false;

            StartFadeAnimation(0.0, 1.0, _privacyScreenSettings.PrivacyScreenFadeInAnimationDuration);

            this.LogDebug("Activating Privacy Mode");
        }

        private async Task DeactivatePrivacyMode()
        {
            if (!_privacyMode)
            {
                return;
            }

            // Only flags the fade-out; the next processed frame starts it, and _privacyMode stays
            // true until that fade reaches 0.
            _startFadeOutAnimation = true;
            // The endpoint is reattached only while started, so a stopped stream does not begin
            // receiving frames again.
            if (_isStarted)
            {
                await _cameraStream.Publisher.Attach(_virtualCameraDataEndpoint);
            }

            this.LogDebug("Deactivating privacy Mode");
        }

        private void StartFadeAnimation(double from, double to, TimeSpan duration)
        {
            // Reversing an unfinished fade keeps the same rate: fade-in at 0.6 reversed to 1→0
            // over 1s gives from=0.6 and duration 1s*(1-|0.6-1.0|)=0.6s.
            if (_fadeAnimation != null && !_fadeAnimation.IsCompleted)
            {
                var currentValue = _fadeAnimation.ComputeValue();
                duration = TimeSpan.FromTicks((long) (duration.Ticks * (1.0 - Math.Abs(currentValue - from))));
                from = currentValue;
            }

            _fadeAnimation =
                new AnimatedImageProcessing(_timerFactory.TimeProvider.Timestamp, _timerFactory.TimeProvider, duration,
                    from, to);
        }


        private async Task HandleMessage([CanBeNull] VirtualCameraPrivacyScreenSettings settings)
        {
            _privacyScreenSettings = settings;
            SetAvailability();


            // Frames already pass unchanged once Enabled is false, so this mainly reattaches the
            // camera endpoint if privacy had detached it.
            if (!_privacyScreenSettings.Enabled && _privacyMode)
            {
                await DeactivatePrivacyMode();
            }

            // Releases the previous privacy image's unmanaged buffer before the factory replaces
            // it.
            _privacyCameraData?.Data?.Dispose();
            if (!_cameraImageFactory.CreatePrivacyBackgroundImage(_privacyScreenSettings.BackgroundImage,
                out _privacyCameraData))
            {
                this.LogWarning("No background image created for privacy camera stream");
            }
        }
    }
}
