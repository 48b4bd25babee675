/*
 * Feeds a virtual camera with processed frames from the device's secondary camera. The constructor
 * builds a chain of streams from the factory (avatar, virtual camera, attention highlight, privacy
 * screen, then resize) and listens to the last stage's availability. Available is true only when
 * that stage and the virtual camera manager are both available. UpdateSetting normalizes the
 * settings and pushes only the changed parts into the settings streams the chain was built with.
 * Start and Stop, serialized by a semaphore, create and remove the virtual camera and hook its
 * state event, and frames flow to the manager only while it reports started and connected.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.AvatarCommunication.Host;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Device.FacialLandmarks;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;
using Tobii.Experience.Streaming.Domain.Streams.Device.SecondaryCameraImage;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;
using Tobii.Experience.Streaming.Domain.Streams.VirtualCamera;
using Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Experience.Streaming.Domain.Features
{
    public class VirtualCameraFeature : IVirtualCameraFeature
    {
        /// <summary>
        /// Serializes Start and Stop. The _started check at the top of Start runs inside this
        /// lock.
        /// </summary>
        private readonly SemaphoreSlim _startStopLock = new(1, 1);
        /// <summary>
        /// Holds the last settings applied by UpdateSetting as a private copy; UpdateSetting
        /// compares new settings against it part by part.
        /// </summary>
        private VirtualCameraSettings _virtualCameraSettings;
        private readonly IAvailabilityStream<UserPresenceData> _userPresenceStream;
        private readonly IAvailabilityStream<PresenceData> _presenceStream;
        private readonly IAvailabilityStream<AmbientLightLevelData> _ambientLightLevel;
        private readonly IVirtualStreamFactory _virtualStreamFactory;
        private readonly IAvailabilityStream<CameraData> _secondaryCameraStream;
        private readonly IAvailabilityStream<FacialLandmarks3dData> _facialLandmarks3dStream;
        private readonly IAvailabilityStream<MultiFaceData> _multiFaceStream;
        private readonly ITimerFactory _timerFactory;
        private readonly IImageModification _imageModification;
        private readonly IVCamInterfaceManager _vCamInterfaceManager;
        private readonly IEnvironmentHelper _environmentHelper;
        private readonly IAvatarHost _avatarHost;
        /// <summary>
        /// This is the last stage of the chain: its frames go to the virtual camera and its
        /// availability feeds Available.
        /// </summary>
        private IAvailabilityStream<VirtualCameraData> _resizeStream;
        private SettingsStream<VirtualCameraSettings> _virtualCameraSettingsStream;
        private SettingsStream<VirtualCameraPrivacyScreenSettings> _privacyScreenSettingsStream;
        private SettingsStream<AttentionHighlightSettings> _attentionHighlightSettingsStream;
        private SettingsStream<HidStatusStreamSettings> _hidStatusStreamSettingsStream;
        private SettingsStream<AvatarSettings> _avatarSettingsStream;
        private IAvatarCameraStream _avatarStream;
        /// <summary>
        /// The frame endpoint is attached only while connected; the availability endpoint stays
        /// attached from setup until Dispose.
        /// </summary>
        private readonly InboundEndpoint<VirtualCameraData> _virtualCameraEndpoint;
        private readonly InboundEndpoint<Availability> _availabilityEndpoint;
        /// <summary>
        /// Set at the end of Start and cleared in Stop; OnVCamStateChanged ignores state events
        /// while it is false.
        /// </summary>
        private bool _started;

        public bool Available { get; private set; }

        public event EventHandler<bool> AvailabilityChanged;

        public event EventHandler<bool> VirtualCameraActive;

        public VirtualCameraFeature(
            VirtualCameraSettings virtualCameraSettings,
            IAvailabilityStream<CameraData> secondaryCameraStream,
            IAvailabilityStream<UserPresenceData> userPresenceStream,
            IAvailabilityStream<PresenceData> presenceStream,
            IAvailabilityStream<AmbientLightLevelData> ambientLightLevel,
            IAvailabilityStream<FacialLandmarks3dData> facialLandmarks3dStream,
            IAvailabilityStream<MultiFaceData> multiFaceStream,
            IVirtualStreamFactory virtualStreamFactory,
            ITimerFactory timerFactory,
            IImageModification imageModification,
            IVCamInterfaceManager vCamInterfaceManager,
            IAvatarHost avatarHost,
            IEnvironmentHelper environmentHelper)
        {
            // The settings are copied so later changes to the caller's object do not reach the
            // streams. SetupStreams reads this copy, so it must be assigned first.
            _virtualCameraSettings = new VirtualCameraSettings(virtualCameraSettings);
            _secondaryCameraStream = secondaryCameraStream;
            _userPresenceStream = userPresenceStream;
            _presenceStream = presenceStream;
            _ambientLightLevel = ambientLightLevel;
            _virtualStreamFactory = virtualStreamFactory;
            _facialLandmarks3dStream = facialLandmarks3dStream;
            _multiFaceStream = multiFaceStream;
            _timerFactory = timerFactory;
            _imageModification = imageModification;
            _vCamInterfaceManager = vCamInterfaceManager;
            _environmentHelper = environmentHelper;
            _avatarHost = avatarHost;

            _virtualCameraEndpoint = new InboundEndpoint<VirtualCameraData>(new DirectInvocationExecutor(), Handle);
            _availabilityEndpoint = new InboundEndpoint<Availability>(new DirectInvocationExecutor(), HandleAvailability);

            SetupStreams();
            // The stored copy is not yet normalized, so this call publishes only when
            // normalization changes something. For example, avatar enabled with smart framing
            // enabled turns smart framing off and updates the streams. The returned task is not
            // awaited.
            _ = UpdateSetting(virtualCameraSettings);
        }

        /// <summary>
        /// Each factory call takes the stream built before it, so the order is fixed. Facial
        /// landmarks feed the avatar stream. The secondary camera and avatar feed the virtual
        /// camera stream. Presence and multi-face data wrap it with attention highlighting.
        /// Presence, ambient light and HID settings wrap that with the privacy screen. Resize comes
        /// last.
        /// </summary>
        private void SetupStreams()
        {
            // Each settings stream starts from the matching part of the stored copy; UpdateSetting
            // later publishes into these same instances.
            _virtualCameraSettingsStream = new SettingsStream<VirtualCameraSettings>(_virtualCameraSettings);
            _privacyScreenSettingsStream = new SettingsStream<VirtualCameraPrivacyScreenSettings>(_virtualCameraSettings.PrivacyScreen);
            _attentionHighlightSettingsStream = new SettingsStream<AttentionHighlightSettings>(_virtualCameraSettings.AttentionHighlight);
            _hidStatusStreamSettingsStream = new SettingsStream<HidStatusStreamSettings>(_virtualCameraSettings.PrivacyScreen.HidStatusStreamSettings);
            _avatarSettingsStream = new SettingsStream<AvatarSettings>(_virtualCameraSettings.Avatar);

            _avatarStream = _virtualStreamFactory.CreateAvatarCameraStream(
                _facialLandmarks3dStream,
                _avatarHost,
                new DirectInvocationExecutor(),
                new DirectInvocationExecutor(),
                _avatarSettingsStream);

            var virtualCameraStream = _virtualStreamFactory.CreateVirtualCameraStream(
                _secondaryCameraStream,
                _avatarStream,
                _virtualCameraSettingsStream,
                new DirectInvocationExecutor(),
                new DirectInvocationExecutor(),
                new DirectInvocationExecutor());

            var attentionCameraStream = _virtualStreamFactory.CreateAttentionCameraStream(
                _userPresenceStream,
                virtualCameraStream,
                _multiFaceStream,
                _attentionHighlightSettingsStream,
                _imageModification,
                _timerFactory,
                new DirectInvocationExecutor(),
                new DirectInvocationExecutor(),
                new DirectInvocationExecutor());

            var privacyCameraStream = _virtualStreamFactory.CreatePrivacyCameraStream(
                attentionCameraStream,
                _presenceStream,
                _userPresenceStream,
                _ambientLightLevel,
                _privacyScreenSettingsStream,
                _hidStatusStreamSettingsStream,
                new DirectInvocationExecutor(),
                new DirectInvocationExecutor(),
                new DirectInvocationExecutor(),
                new DirectInvocationExecutor(),
                new DirectInvocationExecutor(),
                new DirectInvocationExecutor(),
                new DirectInvocationExecutor(),
                new DirectInvocationExecutor(),
                _imageModification);

            _resizeStream = _virtualStreamFactory.CreateResizeStream(privacyCameraStream, _imageModification);

            // Available is computed once before the availability endpoint is attached; later
            // changes arrive through HandleAvailability.
            SetAvailability();

            _resizeStream.AvailabilityPublisher.Attach(_availabilityEndpoint);
        }

        /// <summary>
        /// Hands each frame's buffer and its DataLength to the virtual camera manager inside the
        /// callback given to Data.Invoke; the returned task is already complete.
        /// </summary>
        private Task Handle(VirtualCameraData cameraData)
        {
            cameraData.Data.Invoke(
                data =>
                {
                    _vCamInterfaceManager.SetYUVBuffer(data, cameraData.Data.DataLength);
                });

            return Task.CompletedTask;
        }

        /// <summary>
        /// The incoming Availability value is ignored; both sources are read again.
        /// </summary>
        private async Task HandleAvailability(Availability arg)
        {
            SetAvailability();
            await Task.CompletedTask;
        }

        private void SetAvailability()
        {
            // The manager's availability is only sampled here, so a change in it alone is seen at
            // the next stream availability message.
            var newAvailable = _resizeStream.Availability.Available && _vCamInterfaceManager.Available;

            if (newAvailable == Available)
            {
                return;
            }

            Available = newAvailable;
            AvailabilityChanged?.Invoke(this, Available);
        }

        /// <summary>
        /// Works on a copy so the caller's object is never changed. The rules below make avatar
        /// mode switch off smart framing, and also switch off attention highlighting when the
        /// avatar settings ask for it.
        /// </summary>
        public async Task UpdateSetting(VirtualCameraSettings settings)
  {
            settings = new VirtualCameraSettings(settings);

            if (settings.Avatar.DisableAttentionHighlight &&
                settings.Avatar.Enabled &&
                settings.AttentionHighlight.Enabled)
            {
                settings.AttentionHighlight.Enabled = false;
            }

            if (settings.Avatar.Enabled && settings.AttentionHighlight.SmartFramingSettings.Enabled)
            {
                settings.AttentionHighlight.SmartFramingSettings.Enabled = false;
            }

            // The comparison happens after normalization. If the stored settings already have
            // smart framing off and the caller sends avatar on with smart framing on, the
            // normalized copy equals the stored one and nothing is published.
            if (this._virtualCameraSettings.Equals(settings))
            {
                return;
            }

            this.LogDebug($"Settings for Virtual Camera updated. Attention: {settings.AttentionHighlight.Enabled}, " +
            $"Privacy: {settings.PrivacyScreen.Enabled}, {settings.PrivacyScreen.BackgroundImage}" +
            $"Avatar: {settings.Avatar.Enabled}, {settings.Avatar.AvatarUrl}");

            // The HID status stream is republished whenever any privacy screen field changes, even
            // if its own settings are equal.
            if (!_virtualCameraSettings.PrivacyScreen.Equals(settings.PrivacyScreen))
            {
                await _privacyScreenSettingsStream.Update(settings.PrivacyScreen);
                await _hidStatusStreamSettingsStream.Update(settings.PrivacyScreen.HidStatusStreamSettings);
            }

            if (!_virtualCameraSettings.AttentionHighlight.Equals(settings.AttentionHighlight))
            {
                await _attentionHighlightSettingsStream.Update(settings.AttentionHighlight);
            }

            if (!_virtualCameraSettings.Avatar.Equals(settings.Avatar))
            {
                await _avatarSettingsStream.Update(settings.Avatar);
            }

            // The full settings stream is published on every accepted change, after the part
            // streams.
            await _virtualCameraSettingsStream.Update(settings);

            // The new settings are stored only after all updates complete. If one update throws,
            // the old settings remain and the next call compares against them again.
            _virtualCameraSettings = settings;
        }

        /// <summary>
        /// A second Start while already started returns at once.
        /// </summary>
        public async Task Start()
        {
            await _startStopLock.WaitAsync();
            try
            {
                if (_started)
                {
                    return;
                }

                // The virtual camera device is created only on Windows 11 or later. This happens
                // after the lock is taken.
                if (_environmentHelper.IsWindowsVersionOrHigher(WindowsVersionEnum.Windows11))
                {
                    await _vCamInterfaceManager.CreateVirtualCamera();
                }

                // The state handler is hooked before the manager's Subscribe, but it ignores
                // events until _started is set at the end of Start; the Started check below covers
                // a camera that is already running.
                _vCamInterfaceManager.VCamStateChanged += OnVCamStateChanged;

                _vCamInterfaceManager.Subscribe();

                if (_vCamInterfaceManager.Started)
                {
                    await Subscribe();
                }

                _started = true;
                this.LogDebug("Virtual Camera feature started");
            }
            finally
            {
                _startStopLock.Release();
            }
        }

        /// <summary>
        /// If Connect leaves the manager disconnected, no frame endpoint is attached and frames
        /// stay off until the next started event tries again.
        /// </summary>
        private async Task Subscribe()
        {
            await _vCamInterfaceManager.Connect();

            if (!_vCamInterfaceManager.Connected)
            {
                return;
            }

            await _resizeStream.Publisher.Attach(_virtualCameraEndpoint);
            this.LogDebug("Virtual Camera feature subscribed");
        }

        /// <summary>
        /// Runs in Stop, in Dispose and on a stopped event, whether or not a connection was made.
        /// </summary>
        private void Unsubscribe()
        {
            _vCamInterfaceManager.Disconnect();
            _resizeStream.Publisher.Detach(_virtualCameraEndpoint);

            this.LogDebug("Virtual Camera feature unsubscribed");
        }

        /// <summary>
        /// Runs outside the start/stop lock. VirtualCameraActive reports the manager's state even
        /// when Subscribe could not connect.
        /// </summary>
        private async Task OnVCamStateChanged(object sender, bool vcamStarted)
        {
            if (!_started)
            {
                return;
            }

            if (vcamStarted)
            {
                await Subscribe();
            }
            else
            {
                Unsubscribe();
            }

            VirtualCameraActive?.Invoke(this, vcamStarted);
        }

        /// <summary>
        /// Unlike Start, there is no _started check, so every call runs the full teardown: frames
        /// detached, avatar host stopped, state events dropped, virtual camera removed, then
        /// _started cleared.
        /// </summary>
        public async Task Stop()
        {
            await _startStopLock.WaitAsync();

            try
            {
                Unsubscribe();
                await _avatarStream.StopAvatarHost();
                _vCamInterfaceManager.Unsubscribe();
                _vCamInterfaceManager.VCamStateChanged -= OnVCamStateChanged;
                await _vCamInterfaceManager.RemoveVirtualCamera();
                _started = false;
                this.LogDebug("Virtual Camera feature stopped");
                // The 100 ms wait happens while the lock is still held, so a Start queued behind
                // Stop waits for it too.
                await Task.Delay(100);
            }
            finally
            {
                _startStopLock.Release();
            }
        }

        /// <summary>
        /// Does not take the lock, stop the avatar host or remove the virtual camera; it detaches
        /// the frames, the state handler and the availability endpoint.
        /// </summary>
        public void Dispose()
        {
            Unsubscribe();
            _vCamInterfaceManager.VCamStateChanged -= OnVCamStateChanged;
            _resizeStream.AvailabilityPublisher.Detach(_availabilityEndpoint);
        }
    }
}
