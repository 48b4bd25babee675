/*
 * Republishes frames as VirtualCameraData from one of two camera sources: the avatar camera when
 * settings enable the avatar, the secondary camera otherwise. A source is attached only while
 * Publisher has receivers and settings have arrived, and each settings message re-selects it.
 * Availability follows the selected source and is false until settings arrive. It is sent only on
 * change, and each new availability receiver gets the current value at once.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;

namespace Tobii.Experience.Streaming.Domain.Streams.VirtualCamera;

internal sealed class VirtualCameraStream : IAvailabilityStream<VirtualCameraData>
{
    public IPublisher<VirtualCameraData> Publisher => _outbound;
    public IPublisher<Availability> AvailabilityPublisher => _outboundAvailability;
    public Availability Availability { get; private set; } = new Availability(false);
    private readonly IAvailabilityStream<Device.SecondaryCameraImage.CameraData> _secondaryCameraImageStream;
    private readonly IAvailabilityStream<Device.SecondaryCameraImage.CameraData> _avatarCameraStream;
    private readonly InboundEndpoint<Device.SecondaryCameraImage.CameraData> _cameraStreamEndpoint;
    private readonly OutboundEndpoint<VirtualCameraData> _outbound;
    private readonly OutboundEndpoint<Availability> _outboundAvailability;
    private readonly InboundEndpoint<Availability> _availabilityEndpoint;
    private bool _isStarted;
    private Features.VirtualCameraSettings? _virtualCameraSettings;
    /// <summary>
    /// One reusable buffer per frame byte length, disposed and cleared in Stop.
    /// </summary>
    private readonly Dictionary<int, UnmanagedByteArray> _cameraDataByteArrays = new();

    public VirtualCameraStream(
        IAvailabilityStream<Device.SecondaryCameraImage.CameraData> secondaryCameraStream,
        IAvailabilityStream<Device.SecondaryCameraImage.CameraData> avatarCameraStream,
        IStream<Features.VirtualCameraSettings> settingsStream,
        IExecutor executor,
        IExecutor availabilityExecutor,
        IExecutor settingsExecutor)
    {
        _secondaryCameraImageStream = secondaryCameraStream;
        _avatarCameraStream = avatarCameraStream;
        _cameraStreamEndpoint = new InboundEndpoint<Device.SecondaryCameraImage.CameraData>(executor, HandleMessage);
        _availabilityEndpoint = new InboundEndpoint<Availability>(availabilityExecutor, HandleAvailability);
        _outbound = new OutboundEndpoint<VirtualCameraData>(false);
        _outbound.OnFirstReceiverAttached += async (_, _) => { await Start(); };
        _outbound.OnLastReceiverDetached += (_, _) => { Stop(); };
        _outboundAvailability = new OutboundEndpoint<Availability>(false);
        // New availability receivers get the current value right away, since SetAvailability only
        // sends on change.
        _outboundAvailability.OnFirstReceiverAttached += async (_, receiver) => { await receiver.Send(Availability); };
        _outboundAvailability.OnSubsequentReceiverAttached +=
            async (_, receiver) => { await receiver.Send(Availability); };
        var settingsEndpoint = new InboundEndpoint<Features.VirtualCameraSettings>(settingsExecutor, HandleMessage);
        settingsStream.Publisher.Attach(settingsEndpoint);
        // SetupAvailability is started but not awaited, so the constructor can return before the
        // source availability publishers are attached.
        SetupAvailability();
    }

    private async Task SetupAvailability()
    {
        await SetAvailability();
        await _secondaryCameraImageStream.AvailabilityPublisher.Attach(_availabilityEndpoint);
        await _avatarCameraStream.AvailabilityPublisher.Attach(_availabilityEndpoint);
    }

    private async Task SetAvailability()
    {
        var available = false;
        if (_virtualCameraSettings is not null)
            available = _virtualCameraSettings.Avatar.Enabled
                ? _avatarCameraStream.Availability.Available
                : _secondaryCameraImageStream.Availability.Available;
        // Only a change is published; for example, with settings still null the computed false
        // equals the initial value, so nothing is sent.
        if (available == Availability.Available) return;
        Availability = new Availability(available);
        await _outboundAvailability.Send(Availability);
    }

    private async Task HandleAvailability(Availability availability)
    {
        await SetAvailability();
    }

    private async Task HandleMessage(Device.SecondaryCameraImage.CameraData cameraData)
    {
        // Buffers are keyed by byte length, so a resolution change such as 640x480 to 1280x720
        // frames allocates a new buffer, and the old one stays in the dictionary until Stop.
        var size = cameraData.Data.Length;
        if (!_cameraDataByteArrays.ContainsKey(size))
        {
            this.LogDebug($"New camera image size {size}, creating new buffer size.");
            _cameraDataByteArrays.Add(size, new UnmanagedByteArray(cameraData.Data));
        }
        else
        {
            _cameraDataByteArrays[size].Update(cameraData.Data);
        }

        // The sent frame refers to the shared buffer for its size, which the next frame of that
        // size passes to Update.
        await _outbound.Send(new VirtualCameraData
        {
            Data = _cameraDataByteArrays[size], ImageWidth = cameraData.Width, ImageHeight = cameraData.Height
        });
    }

    private async Task Start()
    {
        this.LogDebug("Starting virtual camera stream");
        _isStarted = true;

        await SelectAndAttachStream();
    }

    private void Stop()
    {
        this.LogDebug("Stopping virtual camera stream");

        // Detaches from both sources, because which of them is attached is not tracked here.
        _secondaryCameraImageStream.Publisher.Detach(_cameraStreamEndpoint);
        _avatarCameraStream.Publisher.Detach(_cameraStreamEndpoint);

        ClearCameraData();
        _isStarted = false;
    }

    private void ClearCameraData()
    {
        foreach (var data in _cameraDataByteArrays.Values)
        {
            data.Dispose();
        }

        _cameraDataByteArrays.Clear();
    }

    private async Task SelectAndAttachStream()
    {
        // Does nothing until a receiver has started the stream and settings have arrived; both
        // Start and each settings message call this again.
        if (!_isStarted)
        {
            return;
        }

        if (_virtualCameraSettings is null)
        {
            return;
        }

        if (_virtualCameraSettings.Avatar.Enabled)
        {
            // The other source is detached first, so only one source feeds the endpoint.
            _secondaryCameraImageStream.Publisher.Detach(_cameraStreamEndpoint);
            await _avatarCameraStream.Publisher.Attach(_cameraStreamEndpoint);
        }
        else
        {
            _avatarCameraStream.Publisher.Detach(_cameraStreamEndpoint);
            await _secondaryCameraImageStream.Publisher.Attach(_cameraStreamEndpoint);
        }
    }

    private async Task HandleMessage(Features.VirtualCameraSettings settings)
    {
        // Availability is recomputed before reattaching, so a switch to an unavailable source is
        // announced even while stopped.
        _virtualCameraSettings = settings;
        await SetAvailability();
        await SelectAndAttachStream();
    }
}
