/*
 * Briefly opens a camera, preferring one whose name contains "Tobii", and takes one uncompressed
 * NV12 low-lag photo that is then thrown away. Each call creates a new MediaCapture and disposes
 * it in a finally block. The photo capture is finished even if capturing fails.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;

namespace Tobii.Tech.NETCommon.UWP
{
    public class WebCamHelper : IWebCamHelper
    {
        MediaCapture _mediaCapture;

        public async Task PokeCameraFeed()
        {
            _mediaCapture = new MediaCapture();
            try
            {
                // settings is null when no camera name matches, and VideoDeviceId is then left
                // null.
                DeviceInformation settings = await GetTobiiAwareCamera();

                var mediaCaptureInitializationSettings = new MediaCaptureInitializationSettings()
                {
                    VideoDeviceId = settings?.Id
                };

                await _mediaCapture.InitializeAsync(mediaCaptureInitializationSettings);

                LowLagPhotoCapture lowLagPhotoCapture = await _mediaCapture.PrepareLowLagPhotoCaptureAsync(ImageEncodingProperties.CreateUncompressed(MediaPixelFormat.Nv12));

                try
                {
                    await lowLagPhotoCapture.CaptureAsync();
                }
                finally
                {
                    await lowLagPhotoCapture.FinishAsync();
                }
            }
            finally
            {
                _mediaCapture.Dispose();
            }
        }

        async Task<DeviceInformation> GetTobiiAwareCamera()
        {
            var deviceInformationCollection = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);

            // string.Contains is case-sensitive, so a name containing only "tobii" does not match.
            return deviceInformationCollection.FirstOrDefault(x => x.Name.Contains("Tobii"));
        }
    }
}
