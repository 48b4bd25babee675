// Stands in for the Windows Runtime camera capture API (Windows.Media.Capture,
// Windows.Media.MediaProperties). This machine has no camera: initialising a capture fails.
using System;
using System.Threading.Tasks;

namespace Windows.Media.MediaProperties
{
    public enum MediaPixelFormat
    {
        Nv12 = 0,
        Bgra8 = 1
    }

    public sealed class ImageEncodingProperties
    {
        private ImageEncodingProperties(MediaPixelFormat format)
        {
            Format = format;
        }

        public MediaPixelFormat Format { get; }

        public static ImageEncodingProperties CreateUncompressed(MediaPixelFormat format) => new ImageEncodingProperties(format);
    }
}

namespace Windows.Media.Capture
{
    public sealed class MediaCaptureInitializationSettings
    {
        public string VideoDeviceId { get; set; }
    }

    public sealed class LowLagPhotoCapture
    {
        internal LowLagPhotoCapture()
        {
        }

        public Task CaptureAsync() => Task.CompletedTask;
        public Task FinishAsync() => Task.CompletedTask;
    }

    public sealed class MediaCapture : IDisposable
    {
        private bool _initialized;

        /// <summary>
        /// Fails: there is no video capture device.
        /// </summary>
        public Task InitializeAsync(MediaCaptureInitializationSettings settings) =>
            Task.FromException(new InvalidOperationException("No video capture device is present."));

        public Task<LowLagPhotoCapture> PrepareLowLagPhotoCaptureAsync(Windows.Media.MediaProperties.ImageEncodingProperties type) =>
            _initialized ? Task.FromResult(new LowLagPhotoCapture())
                : Task.FromException<LowLagPhotoCapture>(new InvalidOperationException("The capture is not initialised."));

        public void Dispose()
        {
        }
    }
}
