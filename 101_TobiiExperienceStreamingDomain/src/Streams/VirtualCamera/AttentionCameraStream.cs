/*
 * Produces a virtual camera feed that passes frames through from an aggregated camera stream. When
 * attention highlighting is enabled, it zooms and dims each frame depending on whether the user is
 * looking at the screen and where the peeker stream finds users. The first downstream receiver
 * causes upstream subscription, and the last detach removes it. Presence and peeker handlers only
 * cache their latest message. Each camera frame compares those caches and the settings with
 * snapshots from the previous processed frame, retargets the animations, samples them and modifies
 * the frame's image data before forwarding it. Availability is recomputed whenever any upstream
 * source or the settings report, and it is published only when it changes.
 */
using Microsoft.VisualStudio.Threading;
using System;
using System.Linq;
using System.Threading.Tasks;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Domain.Features;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;
using Tobii.Experience.Streaming.Domain.Streams.Peeker;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.Experience.Streaming.Domain.Streams.VirtualCamera
{
    internal class AttentionCameraStream : IAvailabilityStream<VirtualCameraData>
    {
        /// <summary>
        /// Attaching to or detaching from this endpoint starts and stops the upstream subscriptions
        /// wired in the constructor.
        /// </summary>
        private readonly IOutboundEndpoint<VirtualCameraData> _outbound;
        private readonly IOutboundEndpoint<Availability> _outboundAvailability;

        private readonly IAvailabilityStream<VirtualCameraData> _aggregatedCameraStream;
        private readonly IAvailabilityStream<UserPresenceData> _userPresenceStream;
        private readonly IAvailabilityStream<PeekerData> _peekerStream;
        private readonly IImageModification _imageModification;
        private readonly ITimeProvider _timeProvider;

        /// <summary>
        /// The camera, presence and peeker endpoints are all built with the same executor.
        /// Availability and settings endpoints use their own executors.
        /// </summary>
        private readonly InboundEndpoint<VirtualCameraData> _virtualCameraEndpoint;
        private readonly InboundEndpoint<UserPresenceData> _userPresenceEndpoint;
        private readonly InboundEndpoint<PeekerData> _peekerEndpoint;
        private readonly InboundEndpoint<Availability> _availabilityEndpoint;

        /// <summary>
        /// Holds the latest cached message and the one seen at the last processed frame;
        /// PresenceDataChanged compares the two.
        /// </summary>
        private UserPresenceData _lastUserPresenceData;
        private UserPresenceData _previousUserPresenceData;

        private PeekerData _lastPeekerData;
        private PeekerData _previousPeekerData;

        /// <summary>
        /// The previous snapshot feeds SettingsChanged. It is null until the first frame is
        /// processed with highlighting enabled.
        /// </summary>
        private AttentionHighlightSettings _attentionHighlightSettings;
        private AttentionHighlightSettings _previousSettings;

        /// <summary>
        /// Each animation runs a factor from its current value to a target over the configured
        /// duration. It is replaced only when the target changes, so a running animation keeps its
        /// progress.
        /// </summary>
        private AnimatedImageProcessing _zoomAnimation;
        private AnimatedImageProcessing _smartZoomScaleAnimation;
        private AnimatedImageProcessing _intensityAnimation;

        /// <summary>
        /// These are the last sampled animation values, and new animations start from them so
        /// retargeting does not jump. The smart zoom scale starts at 1 before any sample.
        /// </summary>
        private double _zoomFactor;
        private double _smartZoomScale = 1;
        private double _intensityFactor;

        /// <summary>
        /// The crop rectangle currently shown. It stays empty until the first zoomed frame.
        /// </summary>
        private Rectangle _zoomRect;
        private AnimatedRectangle _zoomRectAnimation;

        public IPublisher<VirtualCameraData> Publisher => _outbound;
        public IPublisher<Availability> AvailabilityPublisher => _outboundAvailability;

        /// <summary>
        /// Immutable data containing information about this streams availability.
        /// </summary>
        public Availability Availability { get; private set; } = new Availability(false);

        /// <summary>
        /// The peeker stream is built here from the multi-face stream rather than injected.
        /// </summary>
        public AttentionCameraStream(
            IAvailabilityStream<UserPresenceData> userPresenceStream,
            IAvailabilityStream<VirtualCameraData> aggregatedCameraStream,
            IAvailabilityStream<MultiFaceData> multiFaceStream,
            IStream<AttentionHighlightSettings> settingsStream,
            IImageModification imageModification,
            ITimerFactory timerFactory,
            IExecutor executor,
            IExecutor availabilityExecutor,
            IExecutor settingsExecutor)
        {
            _userPresenceStream = userPresenceStream;
            _aggregatedCameraStream = aggregatedCameraStream;
            _imageModification = imageModification;
            _timeProvider = timerFactory.TimeProvider;

            _virtualCameraEndpoint = new InboundEndpoint<VirtualCameraData>(
                executor,
                Handle);
            _userPresenceEndpoint = new InboundEndpoint<UserPresenceData>(
                executor,
                Handle);
            _peekerEndpoint = new InboundEndpoint<PeekerData>(
                executor,
                Handle);

            _peekerStream = new PeekerStream(multiFaceStream, timerFactory);

            _outbound = new OutboundEndpoint<VirtualCameraData>();
            // Upstream feeds are subscribed only while at least one downstream receiver is
            // attached.
            _outbound.OnFirstReceiverAttached += async (sender, args) =>
            {
                await Subscribe();
            };

            _outbound.OnLastReceiverDetached += (sender, args) =>
            {
                Unsubscribe();
            };

            _availabilityEndpoint = new InboundEndpoint<Availability>(
                availabilityExecutor,
                Handle);
            _outboundAvailability = new OutboundEndpoint<Availability>();
            // Every new availability receiver, first or later, immediately gets the current value
            // instead of waiting for the next change.
            _outboundAvailability.OnFirstReceiverAttached += async (sender, receiver) =>
            {
                await receiver.Send(Availability);
            };
            _outboundAvailability.OnSubsequentReceiverAttached += async (sender, receiver) =>
            {
                await receiver.Send(Availability);
            };

            var settingsEndpoint = new InboundEndpoint<AttentionHighlightSettings>(
                settingsExecutor,
                HandleMessage);
            settingsStream.Publisher.Attach(settingsEndpoint);

            SetupAvailability();
        }

        /// <summary>
        /// One shared endpoint is attached to all three upstream availability publishers, so a
        /// report from any of them triggers a full recomputation.
        /// </summary>
        private async Task SetupAvailability()
        {
            SetAvailability();
            await _aggregatedCameraStream.AvailabilityPublisher.Attach(_availabilityEndpoint);
            await _userPresenceStream.AvailabilityPublisher.Attach(_availabilityEndpoint);
            await _peekerStream.AvailabilityPublisher.Attach(_availabilityEndpoint);
        }

        /// <summary>
        /// Returns true only when the computed value differs from the current one; callers publish
        /// only then. For example, with highlighting enabled and smart framing off, camera and
        /// presence available but peeker unavailable, the result is available.
        /// </summary>
        private bool SetAvailability()
        {
            bool availability;
            if (_attentionHighlightSettings == null)
            {
                // Until the first settings arrive, the stream stays unavailable.
                availability = false;
            }
            else if (_attentionHighlightSettings.Enabled)
            {
                // The peeker stream matters only when smart framing is on.
                availability = _aggregatedCameraStream.Availability.Available
                    && _userPresenceStream.Availability.Available
                    && (_attentionHighlightSettings.SmartFramingSettings.Enabled ? _peekerStream.Availability.Available : true);
            }
            else
            {
                // With highlighting disabled, frames pass through unchanged, so only the camera
                // source counts.
                availability = _aggregatedCameraStream.Availability.Available;
            }

            if (Availability.Available != availability)
            {
                Availability = new Availability(availability);
                return true;
            }
            return false;
        }

        private async Task Subscribe()
        {
            await _userPresenceStream.Publisher.Attach(_userPresenceEndpoint);
            await _aggregatedCameraStream.Publisher.Attach(_virtualCameraEndpoint);
            await _peekerStream.Publisher.Attach(_peekerEndpoint);
        }

        private void Unsubscribe()
        {
            _aggregatedCameraStream.Publisher.Detach(_virtualCameraEndpoint);
            _userPresenceStream.Publisher.Detach(_userPresenceEndpoint);
            _peekerStream.Publisher.Detach(_peekerEndpoint);
        }

        /// <summary>
        /// Frames are dropped while unavailable. Being available implies settings have arrived,
        /// because SetAvailability yields false while they are null.
        /// </summary>
        private async Task Handle(VirtualCameraData data)
        {
            if (Availability.Available)
            {
                if (_attentionHighlightSettings.Enabled)
                {
                    await ProcessCameraData(data);
                }
                else
                {
                    await _outbound.Send(data);
                }
            }
        }

        /// <summary>
        /// Animations are retargeted only when presence status, whether peeker sees users, or the
        /// settings changed since the last processed frame. Otherwise the existing animations are
        /// just sampled.
        /// </summary>
        private async Task ProcessCameraData(VirtualCameraData data)
        {
            if (PresenceDataChanged || PeekerDataChanged || SettingsChanged)
            {
                // We must make new animations here to keep the previous animation
                // state when the attention stops looking at the screen.
                SetAnimations(_lastUserPresenceData?.Status == UserPresenceStatus.LookingAtScreen,
                    UseSmartFraming,
                    _attentionHighlightSettings.HighlightOnAttention);
            }

            if (EvaluateAnimations())
            {
                // A factor near 0 means no zoom or no dimming, so that image work is skipped.
                if (!MathHelper.Approximately(_zoomFactor, 0))
                {
                    Zoom(_zoomFactor, _smartZoomScale, data);
                }

                if (!MathHelper.Approximately(_intensityFactor, 0))
                {
                    LowerIntensity(_intensityFactor, data);
                }
            }

            // Snapshots are taken per processed frame, so the change checks compare against the
            // state at the previous frame, not the previous message.
            _previousUserPresenceData = _lastUserPresenceData;
            _previousPeekerData = _lastPeekerData;
            _previousSettings = _attentionHighlightSettings;

            await _outbound.Send(data);
        }

        /// <summary>
        /// The strength is the animated factor times the configured lowering factor. For example, a
        /// factor of 0.5 midway with a lowering factor of 0.6 gives 0.3.
        /// </summary>
        private void LowerIntensity(double intensityFactor, VirtualCameraData virtualCameraData)
        {
            var loweringFactor = _attentionHighlightSettings.IntensityLoweringFactor;

            virtualCameraData.Data.Invoke(data =>
            {
                _imageModification.LowerIntensity(
                    data,
                    virtualCameraData.ImageWidth,
                    virtualCameraData.ImageHeight,
                    (float)intensityFactor * loweringFactor,
                    _attentionHighlightSettings.IntensityAlsoFadeTowardBlack);
            });
        }


        /// <summary>
        /// Smart framing is used whenever UseSmartFraming holds. The normal path ignores the
        /// animated smart scale.
        /// </summary>
        private void Zoom(double zoomFactor, double smartZoomScale, VirtualCameraData virtualCameraData)
        {
            if (UseSmartFraming)
            {
                SmartZoom(zoomFactor, smartZoomScale, virtualCameraData);
                return;
            }

            NormalZoom(zoomFactor, virtualCameraData);
        }


        /// <summary>
        /// Uses the settings' ZoomScale directly, without animating it.
        /// </summary>
        private void NormalZoom(double zoomFactor, VirtualCameraData virtualCameraData)
        {
            var targetRect = ZoomHelper.CalculateZoomValues(
                _attentionHighlightSettings.ZoomScale,
                virtualCameraData);

            SmoothZoom(zoomFactor, virtualCameraData, targetRect);
        }

        /// <summary>
        /// The target rectangle is fitted around the peeker users, using the margins and the
        /// animated scale. User positions are read on every frame, so the target follows them even
        /// when no factor animation is rebuilt.
        /// </summary>
        private void SmartZoom(
            double zoomFactor,
            double zoomScale,
            VirtualCameraData virtualCameraData)
        {
            var targetRect = ZoomHelper.CalculateSmartZoomValues(
                _attentionHighlightSettings.SmartFramingSettings.SmartFramingXMargin,
                _attentionHighlightSettings.SmartFramingSettings.SmartFramingYMargin,
                (float)zoomScale,
                virtualCameraData,
                _lastPeekerData.Users);

            SmoothZoom(zoomFactor, virtualCameraData, targetRect);
        }

        /// <summary>
        /// Requires smart framing enabled and peeker data with at least one user; otherwise zoom
        /// falls back to the normal path.
        /// </summary>
        private bool UseSmartFraming =>
            _attentionHighlightSettings.SmartFramingSettings.Enabled &&
            _lastPeekerData != null &&
            _lastPeekerData.HasUsers;
        
        /// <summary>
        /// The crop rectangle is animated toward the target. The smoothed rectangle is truncated to
        /// integers and passed with the animated zoom factor to ZoomIn.
        /// </summary>
        private void SmoothZoom(
            double zoomFactor,
            VirtualCameraData virtualCameraData,
            Rectangle targetRect)
        {
            SetSmoothingAnimations(targetRect);
            _zoomRect = EvaluateSmoothingAnimations();

            virtualCameraData.Data.Invoke(data =>
            {
                _imageModification.ZoomIn(
                    data,
                    virtualCameraData.ImageWidth,
                    virtualCameraData.ImageHeight,
                    (int)_zoomRect.X,
                    (int)_zoomRect.Y,
                    (int)_zoomRect.Width,
                    (int)_zoomRect.Height,
                    (float)zoomFactor);
            });
        }

        /// <summary>
        /// Returns false until animations exist. The smart scale animation is created together with
        /// the other two in SetAnimations.
        /// </summary>
        private bool EvaluateAnimations()
        {
            if (_zoomAnimation == null || _intensityAnimation == null)
            {
                return false;
            }

            _zoomFactor = _zoomAnimation.ComputeValue();
            _intensityFactor = _intensityAnimation.ComputeValue();
            _smartZoomScale = _smartZoomScaleAnimation.ComputeValue();

            return true;
        }

        /// <summary>
        /// When highlightOnAttention is on and the user is looking, the targets are zoom 1,
        /// ZoomedInScale and intensity 0. When the user is not looking and smart framing is off,
        /// the targets are zoom 0, ZoomedOutScale and intensity 1, so the image zooms out and dims.
        /// Smart framing alone forces the zoom target to 1.
        /// </summary>
        private void SetAnimations(bool attentionScreenIsTrackedScreen, bool useSmartFraming, bool highlightOnAttention)
        {
            var zoomVelocity = (attentionScreenIsTrackedScreen && highlightOnAttention) || useSmartFraming ? 1f : 0f;

            // The running animation is kept when its target is unchanged. A new animation starts
            // from the last sampled value, so a reversal midway continues from the current point.
            if (_zoomAnimation?.TargetIs(zoomVelocity) != true)
            {
                _zoomAnimation = CreateAnimation(
                       _zoomFactor,
                       zoomVelocity,
                       _attentionHighlightSettings.ZoomAnimationDuration);
            }

            float smartZoomScale;
            if (highlightOnAttention)
            {
                smartZoomScale = attentionScreenIsTrackedScreen ? _attentionHighlightSettings.SmartFramingSettings.ZoomedInScale : _attentionHighlightSettings.SmartFramingSettings.ZoomedOutScale;
            }
            else
            {
                smartZoomScale = _attentionHighlightSettings.ZoomScale;
            }
            if (_smartZoomScaleAnimation?.TargetIs(smartZoomScale) != true)
            {
                _smartZoomScaleAnimation = CreateAnimation(
                    _smartZoomScale,
                    smartZoomScale,
                    _attentionHighlightSettings.ZoomAnimationDuration
                );
            }

            // Dimming applies only when highlighting on attention and the user is not looking at
            // the screen.
            var intensityVelocity = highlightOnAttention && !attentionScreenIsTrackedScreen ? 1f : 0f;
            if (_intensityAnimation?.TargetIs(intensityVelocity) != true)
            {
                _intensityAnimation = CreateAnimation(
                    _intensityFactor,
                    intensityVelocity,
                    _attentionHighlightSettings.IntensityAnimationDuration);
            }
        }

        /// <summary>
        /// Animations start at the shared time provider's current timestamp.
        /// </summary>
        private AnimatedImageProcessing CreateAnimation(double from, double to, TimeSpan duration)
        {
            return new AnimatedImageProcessing(_timeProvider.Timestamp, _timeProvider, duration, from, to);
        }

        private Rectangle EvaluateSmoothingAnimations()
        {
            return _zoomRectAnimation.ComputeValue();
        }

        /// <summary>
        /// On the first call, the current rectangle is set to the target, so the first rectangle
        /// animation has no motion.
        /// </summary>
        private void SetSmoothingAnimations(Rectangle targetRect)
        {
            if (_zoomRect.IsEmpty)
            {
                _zoomRect = targetRect;
            }

            // A new rectangle animation starts from the current rectangle each time the target
            // changes, which with smart framing happens whenever the users move.
            if (_zoomRectAnimation?.TargetIs(targetRect) != true)
            {
                _zoomRectAnimation = new AnimatedRectangle(
                    _timeProvider.Timestamp,
                    _timeProvider,
                    _attentionHighlightSettings.ZoomAnimationDuration,
                    _zoomRect,
                    targetRect);
            }
        }

        /// <summary>
        /// Only caches the message; it takes effect on the next camera frame.
        /// </summary>
        private Task Handle(UserPresenceData data)
        {
            _lastUserPresenceData = data;
            return Task.CompletedTask;
        }

        private Task Handle(PeekerData peekerData)
        {
            _lastPeekerData = peekerData;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The incoming value is ignored, and availability is recomputed from every source's
        /// current property.
        /// </summary>
        private async Task Handle(Availability availability)
        {
            if (SetAvailability())
            {
                await _outboundAvailability.Send(Availability);
            }
        }

        /// <summary>
        /// New settings can change availability. Their effect on animations is picked up through
        /// SettingsChanged on the next processed frame.
        /// </summary>
        private async Task HandleMessage(AttentionHighlightSettings settings)
        {
            _attentionHighlightSettings = settings;

            if (SetAvailability())
            {
                await _outboundAvailability.Send(Availability);
            }
        }

        /// <summary>
        /// Only the status is compared. The result is true for the first non-null message.
        /// </summary>
        private bool PresenceDataChanged =>
            _lastUserPresenceData != null &&
            (_previousUserPresenceData == null ||
             _previousUserPresenceData.Status != _lastUserPresenceData.Status);

        /// <summary>
        /// Only HasUsers is compared, so users moving does not rebuild animations.
        /// </summary>
        private bool PeekerDataChanged =>
            _lastPeekerData != null &&
            (_previousPeekerData == null ||
             _previousPeekerData.HasUsers != _lastPeekerData.HasUsers);

        /// <summary>
        /// Any difference reported by Equals counts as a change, which retargets the animations.
        /// </summary>
        private bool SettingsChanged =>
            _attentionHighlightSettings != null &&
            (_previousSettings == null ||
             !_previousSettings.Equals(_attentionHighlightSettings));

    }
}
