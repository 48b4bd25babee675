/*
 * Manages the connection to a virtual camera driver interface and tracks whether the virtual
 * camera is running. The configuration is read at construction and again in UpdateConfiguration;
 * without it, Connect fails and Subscribe and Disconnect do nothing. Connect selects a matching
 * device on a worker thread. Subscribe starts a state watcher whose changes update Started and are
 * raised again as VCamStateChanged. SetYUVBuffer writes frames only while both Started and
 * Connected are true, and UpdateConfiguration resubscribes and reconnects so new settings take
 * effect.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Threading;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Definitions;
using Tobii.Experience.Streaming.Domain.Windows;
using VCamInterfaceWrapper;

namespace Tobii.Experience.Streaming.Domain.Streams.VirtualCamera
{
    public class VCamInterfaceManager : IVCamInterfaceManager
    {
        private readonly IVirtualCameraConfigProvider _virtualCameraConfigProvider;
        private readonly IVCamInterface _vCamInterface;
        private readonly IVCamStateWatcher _vCamStateWatcher;
        private readonly IEnvironmentHelper _environmentHelper;

        private VirtualCameraConfig _virtualCameraConfig;

        private bool _subscribed;

        public event AsyncEventHandler<bool> VCamStateChanged;

        public bool Started { get; private set; }

        public bool Connected { get; private set; }

        /// <summary>
        /// Fixed at construction from whether a configuration existed then; UpdateConfiguration
        /// does not change it.
        /// </summary>
        public bool Available { get; }

        public VCamInterfaceManager(IVirtualCameraConfigProvider virtualCameraConfigProvider,
            IVCamInterface vCamInterface, IVCamStateWatcher vCamStateWatcher, IEnvironmentHelper environmentHelper)
        {
            _virtualCameraConfig = virtualCameraConfigProvider.Value;
            _virtualCameraConfigProvider = virtualCameraConfigProvider;
            _vCamInterface = vCamInterface;
            _vCamStateWatcher = vCamStateWatcher;
            _environmentHelper = environmentHelper;
            Available = _virtualCameraConfig != null;
        }

        public async Task<bool> Connect()
        {
            if (_virtualCameraConfig == null)
            {
                this.LogError("Unable to connect to VCam, config is missing.");
                return false;
            }

            // Repeated calls while connected return true without touching the driver again.
            if (Connected)
                return true;

            // The blocking driver setup runs on the thread pool; its result becomes the Connected
            // state.
            Connected = await Task.Run(ConnectToVCamInterface);

            return Connected;
        }

        public void Disconnect()
        {
            if (_virtualCameraConfig == null)
            {
                return;
            }

            if (!Connected)
                return;

            // Connected is cleared before Free so that SetYUVBuffer stops writing first.
            Connected = false;
            _vCamInterface.Free();
        }

        public void Subscribe()
        {
            if (_virtualCameraConfig == null)
            {
                return;
            }

            _vCamStateWatcher.VCamStateChanged += OnVCamStateChanged;
            // The watcher listens for the configuration's event name, which is why
            // UpdateConfiguration restarts it.
            _vCamStateWatcher.Start(_virtualCameraConfig.EventName);
            _subscribed = true;
        }

        public void Unsubscribe()
        {
            _vCamStateWatcher.VCamStateChanged -= OnVCamStateChanged;
            _vCamStateWatcher.Stop();
            _subscribed = false;
        }

        public async Task UpdateConfiguration()
        {
            _virtualCameraConfig = _virtualCameraConfigProvider.Value;

            // Resubscribing restarts the watcher with the newly loaded event name.
            if (_subscribed)
            {
                Unsubscribe();
                Subscribe();
            }

            // An existing connection is freed and rebuilt with the new config; if Connect fails,
            // Connected stays false.
            if (Connected)
            {
                Connected = false;
                _vCamInterface.Free();
                await Connect();
            }
        }

        public void SetYUVBuffer(IntPtr data, int length)
        {
            // Frames are dropped silently unless the camera has been reported started and the
            // driver is connected.
            if (!Started || !Connected)
                return;

            try
            {
                _vCamInterface.SetYUVBuffer(data, length);
            }
            catch (AccessViolationException ex)
            {
                // An access violation from the driver is logged at debug level and the frame is
                // dropped.
                this.LogDebug("Failed to write to VCam", ex);
            }
        }

        private Task<bool> ConnectToVCamInterface()
        {
            try
            {
                if (!_vCamInterface.Init())
                {
                    this.LogError("Unable to init VCamDriverInterface");
                    return Task.FromResult(false);
                }

                string driverRefName = _virtualCameraConfig.Name;

                // A configuration without a name cannot identify a device, so the connection
                // fails.
                if (string.IsNullOrEmpty(driverRefName))
                {
                    return Task.FromResult(false);
                }

                // On Windows 11 or higher, device paths are matched on a fixed fragment; on older
                // versions they are matched on the configured Name.
                var devices = _vCamInterface.GetDevices().Where(d => d.Path.Contains(_environmentHelper.IsWindowsVersionOrHigher(WindowsVersionEnum.Windows11) ?
                    "vcamdevapi" : driverRefName));

                if (!devices.Any())
                {
                    this.LogError("Tobii Camera for VCamDriverInterface not found");
                    return Task.FromResult(false);
                }

                // Candidates are tried in the order GetDevices returns them, and the first one
                // whose SelectDevice with the configured Id succeeds wins.
                foreach (var deviceInfo in devices)
                {
                    if (_vCamInterface.SelectDevice(deviceInfo.Path, _virtualCameraConfig.Id))
                    {
                        this.LogError("Select Tobii Camera " + deviceInfo.Path);
                        return Task.FromResult(true);
                    }
                }

                this.LogError("Failed to select Tobii Camera " + string.Join(";", devices));
                return Task.FromResult(false);
            }
            catch (Exception ex)
            {
                this.LogError("VCam interface connection exception,", ex);
                return Task.FromResult(false);
            }
        }

        private async Task OnVCamStateChanged(object sender, bool vcamStarted)
        {
            // Repeated reports of the same state are ignored, so VCamStateChanged fires only on
            // real transitions.
            if (Started == vcamStarted)
                return;

            this.LogDebug($"Virtual Camera State changed to started: {vcamStarted}");

            Started = vcamStarted;

            await VCamStateChanged.InvokeAsync(this, Started);
        }

        public void Dispose()
        {
            // Stops state notifications before releasing the driver connection.
            Unsubscribe();
            Disconnect();
        }

        public async Task CreateVirtualCamera()
        {
            // Index 0 is used when the configured Name equals this fixed string, and 1 otherwise;
            // a failure in the driver call is only logged.
            int idx = _virtualCameraConfig.Name == "acercamerasource" ? 0 : 1;

            await Task.Run(() =>
            {
                if (!_vCamInterface.CreateVirtualCamera(idx))
                {
                    this.LogError("CreateVirtualCamera failed.");
                }
            });
        }

        public async Task RemoveVirtualCamera()
        {
            // Uses the same name-to-index mapping as CreateVirtualCamera, so both calls address
            // the same camera.
            int idx = _virtualCameraConfig.Name == "acercamerasource" ? 0 : 1;

            await Task.Run(() =>
            {
                if (!_vCamInterface.RemoveVirtualCamera(idx))
                {
                    this.LogError("RemoveVirtualCamera failed.");
                }
            });
        }
    }
}
