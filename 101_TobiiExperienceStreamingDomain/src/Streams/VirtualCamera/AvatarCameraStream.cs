/*
 * Turns 3D facial landmarks into camera frames rendered by an avatar host and publishes them along
 * with an availability signal. When the first frame receiver attaches, Start starts the host if it
 * is not running, loads the avatar and pushes eye settings. It then subscribes to landmarks and
 * launches a long-running loop that publishes rendered frames, or cycles spinner images while no
 * frame is ready. Each landmarks message is forwarded to the host as face data. Settings messages
 * can start, reconfigure or stop the host, and one semaphore makes start, stop and settings
 * handling run one at a time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.AvatarCommunication.Host;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Features;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams.Device.FacialLandmarks;
using Tobii.Experience.Streaming.Domain.Streams.Device.SecondaryCameraImage;

namespace Tobii.Experience.Streaming.Domain.Streams.VirtualCamera
{
    internal class AvatarCameraStream : IAvatarCameraStream, IAvailabilityStream<CameraData>
    {
        private const int MaxAvatarImageDataLength = 1382400;
        private const int ImageWidth = 1280;
        private const int ImageHeight = 720;
        private const int SpinnerImageCount = 12;

        private readonly IAvailabilityStream<FacialLandmarks3dData> _facialLandmarks3dStream;
        private readonly IAvatarHost _avatarHost;
        private readonly InboundEndpoint<FacialLandmarks3dData> _facialLandmarks3dEndpoint;
        private readonly OutboundEndpoint<CameraData> _outbound;
        private readonly OutboundEndpoint<Availability> _outboundAvailability;
        private readonly SemaphoreSlim _startStopLock;
        private readonly TimeSpan _logInterval = TimeSpan.FromSeconds(1);
        /// <summary>
        /// One buffer is reused for every rendered frame, and the same array goes out as Data in
        /// each CameraData, so a receiver that keeps Data will see it overwritten by the next
        /// frame.
        /// </summary>
        private readonly byte[] _imageData = new byte[MaxAvatarImageDataLength];
        /// <summary>
        /// Filled once in the constructor, one image per index from 0 to SpinnerImageCount - 1.
        /// </summary>
        private CameraData[] _spinnerImageData = new CameraData[SpinnerImageCount];

        private AvatarSettings _settings;
        private CancellationTokenSource _cameraFeedCancellationToken;
        /// <summary>
        /// Index of the next spinner frame to send, cycling through the spinner array.
        /// </summary>
        private int _spindex;

        private bool AvatarHostStarted => _avatarHost.IsRunning;

        public IPublisher<CameraData> Publisher => _outbound;
        public Availability Availability { get; private set; }
        public IPublisher<Availability> AvailabilityPublisher => _outboundAvailability;

        public AvatarCameraStream(
            IAvailabilityStream<FacialLandmarks3dData> facialLandmarks3dStream,
            ICameraImageFactory cameraImageFactory,
            IAvatarHost avatarHost,
            IExecutor executor,
            IExecutor availabilityExecutor,
            IStream<AvatarSettings> settingsStream)
        {
            _facialLandmarks3dStream = facialLandmarks3dStream;
            // Count of one, so only one of Start, Stop and the settings handler holds it at a
            // time.
            _startStopLock = new SemaphoreSlim(1, 1);
            _avatarHost = avatarHost;
            _facialLandmarks3dEndpoint = new InboundEndpoint<FacialLandmarks3dData>(executor, HandleMessage);
            var innerAvailabilityStreamReceiver = new InboundEndpoint<Availability>(availabilityExecutor, HandleAvailability);

            _outbound = new OutboundEndpoint<CameraData>(false);
            // The feed runs only while the frame publisher has receivers: the first attach starts
            // it and the last detach stops it.
            _outbound.OnFirstReceiverAttached += async (sender, args) => { await Start(); };
            _outbound.OnLastReceiverDetached += (sender, args) => Stop();

            _outboundAvailability = new OutboundEndpoint<Availability>(false);

            // Every new availability receiver, first or later, gets the current value at once
            // instead of waiting for the next change.
            _outboundAvailability.OnFirstReceiverAttached += async (sender, receiver)
                => await receiver.Send(Availability);

            _outboundAvailability.OnSubsequentReceiverAttached += async (sender, receiver)
                => await receiver.Send(Availability);

            // Seeded from the landmarks stream before subscribing, so the value is set before any
            // change message arrives.
            Availability = new Availability(_facialLandmarks3dStream.Availability.Available);
            _facialLandmarks3dStream.AvailabilityPublisher.Attach(innerAvailabilityStreamReceiver);

            var settingsReceiver = new InboundEndpoint<AvatarSettings>(new DirectInvocationExecutor(null), HandleMessage);
            settingsStream.Publisher.Attach(settingsReceiver);

            // Each spinner image is created by the factory from its index i.
            for (var i = 0; i < _spinnerImageData.Length; i++)
            {
                cameraImageFactory.CreateSpinnerImage(out _spinnerImageData[i], i);
            }
        }

        private async Task Start()
        {
            await _startStopLock.WaitAsync();
            try
            {
                this.LogDebug("Starting avatar camera stream");
                // If the host is already running, for example because the settings handler started
                // it, loading and eye setup are skipped here.
                if (!AvatarHostStarted)
                {
                    if (!await _avatarHost.Start())
                    {
                        this.LogError("Failed to start Avatar Host");
                        // On failure nothing is attached and no feed starts, and the finally block
                        // still releases the lock.
                        return;
                    }

                    await LoadAvatar();
                    await UpdateEyeSettings();
                }

                await _facialLandmarks3dStream.Publisher.Attach(_facialLandmarks3dEndpoint);
                StartCameraFeedTask();
            }
            finally
            {
                _startStopLock.Release();
            }
        }

        private async Task LoadAvatar()
        {
            // With an empty or whitespace URL no avatar is loaded and the host keeps its current
            // state.
            if (string.IsNullOrWhiteSpace(_settings.AvatarUrl))
            {
                return;
            }

            // Load failures and exceptions are only logged, so Start still goes on to attach
            // landmarks and start the feed.
            try
            {
                if (!await _avatarHost.LoadAvatar(_settings.AvatarUrl))
                {
                    this.LogError("Failed to load avatar url");
                }
            }
            catch (Exception e)
            {
                this.LogError("Failed to load avatar url", e);
            }
        }

        private void Stop()
        {
            // Stop is synchronous because the detach event handler calls it directly, so it blocks
            // on Wait until the lock is free.
            _startStopLock.Wait();
            try
            {
                this.LogDebug("Stopping avatar camera stream");
                // Only the feed and the landmarks subscription stop here, and the host keeps
                // running. It stops only through StopAvatarHost, which runs when settings arrive
                // with Enabled false.
                StopCameraFeedTask();
                _facialLandmarks3dStream.Publisher.Detach(_facialLandmarks3dEndpoint);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                _startStopLock.Release();
            }
        }

        private void StartCameraFeedTask()
        {
            // Each start creates a new token source, and Stop cancels whichever one is current.
            _cameraFeedCancellationToken = new CancellationTokenSource();
            var cancellationToken = _cameraFeedCancellationToken.Token;
            // Unwrap makes the continuation track the async CameraFeed to its end rather than only
            // its launch. OnlyOnFaulted keeps cancellation, which ends the loop by throwing, from
            // being logged as an error.
            new TaskFactory()
                .StartNew(() => CameraFeed(cancellationToken), cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default)
                .Unwrap()
                .ContinueWith(CameraFeedTaskFault, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
        }

        private void CameraFeedTaskFault(Task task)
        {
            this.LogError("Something went wrong in avatar renderer", task.Exception);
        }

        private void StopCameraFeedTask()
        {
            _cameraFeedCancellationToken?.Cancel();
        }

        private async Task CameraFeed(CancellationToken cancellationToken)
        {
            // Set one interval in the past, so the first failed fetch is logged at once.
            var lastLogTime = DateTime.Now - _logInterval;
            // The loop ends only when cancellation throws or an exception other than
            // TimeoutException faults the task.
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    if (_avatarHost.GetPixelBuffer(_imageData))
                    {
                        await _outbound.Send(new CameraData { Data = _imageData, Width = ImageWidth, Height = ImageHeight });
                    }
                    else
                    {
                        // Logging is limited to about one message per interval. If fetches fail
                        // every 16 ms, roughly one message per second is logged.
                        if (DateTime.Now - lastLogTime > _logInterval)
                        {
                            lastLogTime = DateTime.Now;
                            this.LogDebug("Failed to get image from renderer");
                        }

                        await _outbound.Send(_spinnerImageData[_spindex]);
                        // Wraps around: after index 11, (11 + 1) % 12 gives 0.
                        _spindex = (_spindex + 1) % _spinnerImageData.Length;
                    }
                }
                catch (TimeoutException e)
                {
                    // A timeout is logged and the loop continues with the next frame.
                    this.LogError(e.Message, e);
                }
            }
        }

        private async Task HandleMessage(AvatarSettings settings)
        {
            await _startStopLock.WaitAsync();
            try
            {
                // True for the first settings message, when _settings is null, or when either eye
                // flag differs from the previous settings.
                var eyeSettingsChanged = _settings == null
                                         || _settings.UseEyePosition != settings.UseEyePosition
                                         || _settings.AverageEyePositions != settings.AverageEyePositions;
                _settings = settings;

                // _settings is already stored, so if starting fails here, a later Start still uses
                // these settings.
                if (_settings.Enabled && !AvatarHostStarted && !await _avatarHost.Start())
                {
                    this.LogError("Failed to start Avatar Host");
                    return;
                }

                // The avatar is reloaded on every settings message while the host runs, even if
                // the URL is unchanged.
                await UpdateAvatarUrl();

                if (eyeSettingsChanged)
                {
                    await UpdateEyeSettings();
                }

                // A disabled setting stops the host only after the URL and eye updates above have
                // been applied.
                if (!_settings.Enabled)
                {
                    await StopAvatarHost();
                }
            }
            finally
            {
                _startStopLock.Release();
            }
        }

        private async Task UpdateEyeSettings()
        {
            // While the host is stopped the values are not sent. Start sends them after it starts
            // the host.
            if (!AvatarHostStarted)
            {
                return;
            }

            await _avatarHost.SetAvatarCameraSettings("Avatar.UseEyePositionLandmarks", _settings.UseEyePosition);
            await _avatarHost.SetAvatarCameraSettings("Avatar.AverageEyePositionLandmarks", _settings.AverageEyePositions);
        }

        private async Task UpdateAvatarUrl()
        {
            if (!AvatarHostStarted)
            {
                return;
            }

            await LoadAvatar();
        }

        private async Task HandleAvailability(Availability availability)
        {
            // The message content is ignored, and the value is read fresh from the landmarks
            // stream.
            var newValue = _facialLandmarks3dStream.Availability.Available;

            // An unchanged value sends nothing, so receivers only see changes.
            if (newValue == Availability.Available)
            {
                return;
            }

            Availability = new Availability(newValue);
            await _outboundAvailability.Send(Availability);
        }

        /// <summary>
        /// Landmarks reach the host only while it runs. Conversion or host errors are logged at
        /// debug level and swallowed, so the handler always completes.
        /// </summary>
        private Task HandleMessage(FacialLandmarks3dData data)
        {
            try
            {
                if (AvatarHostStarted)
                {
                    _avatarHost.SetFaceData(data.ToAvatarCommunication());
                }
            }
            catch (Exception e)
            {
                this.LogDebug($"Fault message received: {e}");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Called from the settings handler while the lock is held. Calling it when the host is not
        /// running does nothing.
        /// </summary>
        public async Task StopAvatarHost()
        {
            if (AvatarHostStarted)
            {
                await _avatarHost.Stop();
            }
        }
    }
}
