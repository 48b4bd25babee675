/*
 * Two frame sources for the VCam module. AvatarImageSource writes face data from an
 * IFaceDataSource into one named memory file and reads a rendered avatar image back from a second
 * one. CameraImageSource subscribes to the device's secondary camera stream, keeps the latest
 * frame pointer and size under a lock, and copies the bytes out on request. Both GetImage methods
 * run to completion synchronously and return null when there is no frame.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Tobii.AvatarCommunication;
using Tobii.AvatarCommunication.FaceData;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Interaction.Modules.VCam
{
    internal class AvatarImageSource : DisposableBase
    {
        private const string FacialDataSharedMemoryFileName = "tobii.facialdata";
        private const string AvatarImageSharedMemoryFileName = "tobii.avatar.image";

        private const int MaxFacialDataLength = 4096;
        private const int MaxAvatarImageDataLength = 1382400;

        private MemoryFileBlocking _faceDataMemory;
        private MemoryFileBlocking _avatarImageMemory;
        private IFaceDataSource _faceDataSource;
        private readonly TimeSpan _defaultTimeout = TimeSpan.FromMilliseconds(200.0);
        public AvatarImageSource(IFaceDataSource faceDataSource)
        {
            _faceDataSource = faceDataSource;
            _faceDataMemory = new MemoryFileBlocking(FacialDataSharedMemoryFileName, MaxFacialDataLength);
            _avatarImageMemory = new MemoryFileBlocking(AvatarImageSharedMemoryFileName, MaxAvatarImageDataLength);
        }

        /// <summary>
        /// Waits up to 200 ms for the next face data, then writes it. The using block disposes the
        /// write operation even if Write throws.
        /// </summary>
        public async Task Update()
        {
            var facialData = await _faceDataSource.GetNext(_defaultTimeout);

            this.LogInfo("BEGIN writing face data to a file");

            using (var operation = _faceDataMemory.BeginWrite())
            {
                facialData.Write(operation.MemoryStream);
            }

            this.LogInfo("END writing face data to a file");
        }

        /// <summary>
        /// When BeginRead yields no operation, the method returns null. Otherwise it reads into a
        /// buffer of exactly MaxAvatarImageDataLength bytes, so callers always receive that length
        /// whatever the image size.
        /// </summary>
        public async Task<byte[]> GetImage()
        {
            byte[] imageData = null;
            this.LogInfo("BEGIN reading avatar image");
            using (var operation = _avatarImageMemory.BeginRead(_defaultTimeout))
            {
                if (operation != null)
                {
                    this.LogInfo("RECEIVED avatar image data!");
                    imageData = new byte[MaxAvatarImageDataLength];
                    operation.Read(imageData, 0, imageData.Length);
                }
            }

            this.LogInfo("END reading avatar image");
            await Task.CompletedTask.ConfigureAwait(false);
            return imageData;
        }

        /// <summary>
        /// The fields are nulled after disposal, so a second pass skips them through the
        /// null-conditional calls.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            base.DisposeManagedResources();
            _faceDataMemory?.Dispose();
            _faceDataMemory = null;
            _avatarImageMemory?.Dispose();
            _avatarImageMemory = null;
        }
    }

    internal class CameraImageSource : DisposableBase
    {
        private readonly Tobii.Tech.NETCommon.TrackingDevice.API.IStreamManager _streamManager;
        private readonly Tobii.Tech.NETCommon.TrackingDevice.API.SecondaryCameraImage.ISecondaryCameraImageSubscription _secondaryCameraImageSubscription;
        private IntPtr _dataSize = IntPtr.Zero;
        private IntPtr _data = IntPtr.Zero;

        private readonly object _lock = new object();

        /// <summary>
        /// Subscribe must return an ISecondaryCameraImageSubscription, because the result of the
        /// as-cast is used without a null check.
        /// </summary>
        public CameraImageSource(Tobii.Tech.NETCommon.TrackingDevice.API.IStreamManager streamManager)
        {
            _streamManager = streamManager;
            _secondaryCameraImageSubscription = _streamManager.Subscribe(Tobii.Tech.NETCommon.TrackingDevice.API.StreamType.SecondaryCamera, null, null) as Tobii.Tech.NETCommon.TrackingDevice.API.SecondaryCameraImage.ISecondaryCameraImageSubscription;
            _secondaryCameraImageSubscription.Data += _secondaryCameraImageSubscription_Data;
        }

        /// <summary>
        /// Only the pointer and size are stored, and under the lock, so GetImage always sees a
        /// matching pair; no bytes are copied here.
        /// </summary>
        private void _secondaryCameraImageSubscription_Data(object sender, Tobii.Experience.Streaming.Domain.Streams.Device.SecondaryCameraImage.CameraData e)
        {
            lock (_lock)
            {
                _data = e.Data;
                _dataSize = e.DataSize;
            }
        }

        /// <summary>
        /// When disposeManaged is false nothing is done; otherwise the handler is detached from the
        /// subscription.
        /// </summary>
        protected override void Dispose(bool disposeManaged)
        {
            if (!disposeManaged)
            {
                return;
            }

            if (_secondaryCameraImageSubscription != null)
            {
                _secondaryCameraImageSubscription.Data -= _secondaryCameraImageSubscription_Data;
            }
        }

        /// <summary>
        /// Copies the latest frame from its native pointer into a new array while holding the lock.
        /// A size of zero, including before any frame has arrived, returns null.
        /// </summary>
        public async Task<byte[]> GetImage()
        {
            byte[] frameData = null;
            lock (_lock)
            {
                int imageSizeInBytes = _dataSize.ToInt32();
                if (imageSizeInBytes != 0)
                {
                    frameData = new byte[imageSizeInBytes];
                    System.Runtime.InteropServices.Marshal.Copy(_data, frameData, 0, imageSizeInBytes);
                }
            }

            await Task.CompletedTask.ConfigureAwait(false);
            return frameData;
        }
    }
}
