/*
 * Reads model and serial number from the connected tracker on a background task and returns them
 * as CachedEyeTrackerData. The read is tried up to five times, one second apart. Specifications
 * come first from the geometry the device reports, and only when that yields nothing is the static
 * model table consulted. A null result means no device info arrived within the tries or
 * cancellation was requested.
 */
using System.Threading;
using System.Threading.Tasks;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.Common.Utils;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.DeviceAdapter.DisplaySetup;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using DisposableBase = Tobii.Configuration.Common.Utils.DisposableBase;

namespace Tobii.Configuration.MonitorMapping
{
    public class EyeTrackerDataLoader : DisposableBase, IEyeTrackerDataLoader
    {
        /// <summary>
        /// Created lazily on the first load and disposed together with the loader.
        /// </summary>
        private CancellationTokenSource _waitForEngineConnectionCts;
        private readonly IEyeTrackerSpecificationsProvider _eyeTrackerSpecificationsProvider;
        private ITemporaryDeviceAccessor _temporaryDeviceAccessor;

        public EyeTrackerDataLoader(ITemporaryDeviceAccessor temporaryDeviceAccessor, IEyeTrackerSpecificationsProvider eyeTrackerSpecificationsProvider)
        {
            _temporaryDeviceAccessor = temporaryDeviceAccessor;
            _eyeTrackerSpecificationsProvider = eyeTrackerSpecificationsProvider;
        }

        public Task<CachedEyeTrackerData> LoadEyeTrackerData(EyeTrackerUrl url, CancellationToken cancellationToken)
        {
            // The token is also passed to Task.Run, so a token that is already cancelled cancels
            // the task before the body runs instead of producing null.
            return Task.Run(
                () =>
                {
                    if (_waitForEngineConnectionCts == null)
                    {
                        _waitForEngineConnectionCts = new CancellationTokenSource();
                    }

                    // Make 5 tries with 1 second delay between iterations
                    var count = 0;
                    // At most five reads; each failed read, including the last, is followed by a
                    // one-second sleep, so a tracker that never answers costs about five seconds
                    // before null is returned.
                    while (count < 5)
                    {
                        _temporaryDeviceAccessor.Devices.Device.GetDeviceInfo(out var deviceInfo);
                        if (deviceInfo != null)
                        {
                            // Device-reported geometry wins, and the static lookup by model name
                            // can also return null, which leaves EyeTrackerSpecifications null in
                            // the result.
                            var eyeTrackerSpecifications = TryGetDynamicGeometry(deviceInfo.Model) ??
                              _eyeTrackerSpecificationsProvider.GetSpecifications(deviceInfo.Model);

                            return new CachedEyeTrackerData
                            {
                                EyeTrackerUrl = url,
                                ModelName = deviceInfo.Model,
                                SerialNumber = deviceInfo.SerialNumber,
                                EyeTrackerSpecifications = eyeTrackerSpecifications
                            };
                        }    
                        
                        // Cancellation is checked only after a failed read, and the sleep is not
                        // interrupted, so a request can take up to a second to take effect.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            // Cancellation has been requested
                            return null;
                        }

                        Thread.Sleep(1000);
                        count++;
                    }

                    return null;
                },
                cancellationToken);
        }

        protected override void Dispose(bool isDisposingManagedResources)
        {
            if (isDisposingManagedResources)
            {
                _waitForEngineConnectionCts?.Dispose();
            }

            base.Dispose(isDisposingManagedResources);
        }

        /// <summary>
        /// Returns null when the device reports no geometry or a width below 0.01, which counts as
        /// not reported and sends the caller to the static table.
        /// </summary>
        private EyeTrackerSpecifications TryGetDynamicGeometry(string modelName)
        {
            _temporaryDeviceAccessor.Devices.Device.GetMountingGeometry(out var geometry);
            if (geometry == null)
            {
                return null;
            }

            if (geometry.WidthMm < 0.01)
            {
                geometry.LogInfo("No gemoetry reported by tracker with model name " + modelName);
                return null;
            }

            // The raw guide count from the device is cast to NumberOfGuides without a range check.
            var numberOfGuides = (NumberOfGuides)geometry.NumberOfGuides;
            // The total width depends on the model family; for example, "IS4_Large" with two
            // guides gets 332 whatever width the device reports.
            var totalWidth = EyeTrackerStaticSpecificationsProvider.GetTotalWidth(modelName, numberOfGuides, geometry.WidthMm);

            return new EyeTrackerSpecifications(
                numberOfGuides,
                geometry.WidthMm,
                totalWidth,
                Angle.FromDegrees(geometry.AngleDegrees),
                geometry.InternalOffsetMm,
                geometry.ExternalOffsetMm);
        }
    }
}
