/*
 * Captures a display output with DXGI desktop duplication on a Direct3D 11 device and delivers it
 * reduced by a power-of-two factor, either as a 32-bit bitmap or as tightly packed BGRA bytes.
 * GrabScreen first makes sure the size-dependent textures exist for the requested factor. Then,
 * under a lock shared with other users of the same object, it acquires the next desktop frame and
 * copies it into a mipmapped GPU texture. The GPU generates the smaller levels, and the matching
 * level is copied into a CPU-readable staging texture and mapped. A timeout yields false with
 * nothing updated; lost access disposes the grabber so IsBroken reports true.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using Tobii.Tech.NETCommon.Mathematics;
using Device = SharpDX.Direct3D11.Device;
using Format = SharpDX.DXGI.Format;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.EyeX.Interaction.Core.ScreenChangesDetection.ScreenGrabbers
{
    public class DXGIGrabber : ScreenGrabberBase
    {
        /// <summary>
        /// How long AcquireNextFrame waits for a new desktop frame before GrabScreen returns false.
        /// </summary>
        private const int TimeoutInMilliseconds = 1000;
        /// <summary>
        /// Supplied by the creator, so every grabber handed the same object serializes its frame
        /// acquire and release with the others.
        /// </summary>
        private readonly object _apiLock;
        private readonly Device _device;
        private readonly Output1 _output1;
        private readonly OutputDuplication _outputDuplication;
        private Texture2D _stagingTexture;
        /// <summary>
        /// Full-screen-size GPU texture whose mip chain provides the reduced images; the view below
        /// is what GenerateMips takes.
        /// </summary>
        private Texture2D _smallerTexture;
        private ShaderResourceView _smallerTextureView;
        private int _imageWidth;
        private int _imageHeight;
        /// <summary>
        /// Factor the textures and snapshot buffers were built for; -1 forces construction on the
        /// first grab.
        /// </summary>
        private int _reduceSizeFactor = -1;

        public DXGIGrabber(Adapter1 adapter1, Output output, Rectangle screenRectangle, Object apiLock)
            : base(screenRectangle)
        {
            _apiLock = apiLock;
            // If a later step fails, the objects already created are disposed before rethrowing,
            // because a throwing constructor hands back no instance that anyone could dispose.
            try
            {
                _device = new Device(adapter1);
                _output1 = output.QueryInterface<Output1>();
                _outputDuplication = _output1.DuplicateOutput(_device);
            }
            catch (Exception)
            {
                if (_device != null)
                {
                    _device.Dispose();
                }
                if (_output1 != null)
                {
                    _output1.Dispose();
                }
                if (_outputDuplication != null)
                {
                    _outputDuplication.Dispose();
                }
                throw;
            }
        }

        public override bool GrabScreen(GrabType grabType, int scaleReduceFactor = 1)
        {
            try
            {
                // Runs outside the lock; it rebuilds textures only when the factor changes and
                // throws ArgumentException for a factor that is not a power of two.
                UpdateScalingStructures(scaleReduceFactor);
                lock (_apiLock)
                {
                    SharpDX.DXGI.Resource screenResource;
                    OutputDuplicateFrameInformation duplicateFrameInformation;
                    // Throws SharpDXException on timeout or lost access, which the catch below
                    // turns into false. The try is entered only after a frame was acquired, so
                    // ReleaseFrame is called only for acquired frames.
                    _outputDuplication.AcquireNextFrame(TimeoutInMilliseconds, out duplicateFrameInformation, out screenResource);
                    try
                    {
                        // When no resource is returned, nothing is copied, yet the frame is still
                        // released and true is returned.
                        if (screenResource != null)
                        {
                            using (screenResource)
                            {
                                TakeScreenSnapshot(screenResource, grabType);
                            }
                        }
                    }
                    finally
                    {
                        // Releasing in finally keeps the duplication ready for the next
                        // AcquireNextFrame even if copying throws.
                        _outputDuplication.ReleaseFrame();
                    }
                }
            }
            catch (SharpDXException e)
            {
                // Both the generic and the DXGI wait-timeout codes are checked; either means no
                // new frame arrived within the timeout.
                if (e.ResultCode == SharpDX.Result.WaitTimeout || (e.ResultCode.Code == SharpDX.DXGI.ResultCode.WaitTimeout.Result.Code))
                {
                    // No image available
                    return false;
                }
                // After this, IsBroken returns true, so owners can drop this grabber and create
                // another.
                if (e.ResultCode.Code == SharpDX.DXGI.ResultCode.AccessLost.Result.Code)
                {
                    // This grabber should not be used anymore.
                    Dispose();
                    return false;
                }
                throw;
            }

            return true;
        }

        public override bool IsBroken()
        {
            return IsDisposed;
        }

        protected override void DisposeManagedResources()
        {
            _outputDuplication.Dispose();
            _output1.Dispose();
            _device.Dispose();
            if (ScreenSnapshot != null)
            {
                ScreenSnapshot.Dispose();
            }

            if (_smallerTexture != null)
            {
                _smallerTexture.Dispose();
            }

            if (_stagingTexture != null)
            {
                _stagingTexture.Dispose();
            }

            if (_smallerTextureView != null)
            {
                _smallerTextureView.Dispose();
            }

            base.DisposeManagedResources();
        }

        private void TakeScreenSnapshot(SharpDX.DXGI.Resource screenResource, GrabType grabType)
        {
            DataBox dataBox;
            using (var screenTexture = screenResource.QueryInterface<Texture2D>())
            {
                // Copies the whole captured frame into mip level 0 of the full-size texture.
                _device.ImmediateContext.CopySubresourceRegion(screenTexture, 0, null, _smallerTexture, 0, 0);
            }
            // Fills levels 1 to 3, each half the size of the one above: 1920 wide becomes 960, 480
            // and 240.
            _device.ImmediateContext.GenerateMips(_smallerTextureView);
            int mipLevel = 0;
            // Computes log2 of the factor. For 8, i takes 1, 2, 4 and mipLevel ends at 3. For 1
            // the loop does not run and level 0, the full image, is used.
            for (int i = 1; i < _reduceSizeFactor; i *= 2)
            {
                mipLevel++;
            }
            _device.ImmediateContext.CopySubresourceRegion(_smallerTexture, mipLevel, null, _stagingTexture, 0, 0);

            // Mapping gives CPU access to the staging texture; the unmap in finally runs even when
            // the grab type is rejected.
            dataBox = _device.ImmediateContext.MapSubresource(_stagingTexture, 0, MapMode.Read, SharpDX.Direct3D11.MapFlags.None);
            try
            {
                if (grabType == GrabType.Bitmap)
                {
                    SaveBitmap(dataBox);
                    return;
                }
                if (grabType == GrabType.BytesBGRA)
                {
                    SaveBytesBGRA(dataBox);
                    return;
                }

                throw new NotImplementedException("GrabType not supported: " + grabType);
            }
            finally
            {
                _device.ImmediateContext.UnmapSubresource(_stagingTexture, 0);
            }
        }

        private unsafe void SaveBytesBGRA(DataBox dataBox)
        {
            if (ScreenSnapshotBytes == null)
            {
                // Allocated only when missing; UpdateScalingStructures clears it on every factor
                // change, so a buffer of the current reduced size is made afterwards.
                ScreenSnapshotBytes = new byte[_imageWidth * _imageHeight * 4];
            }

            fixed (byte* fixedBuffer = ScreenSnapshotBytes)
            {
                // Faster copy without bitmap.
                var ptr = (IntPtr)fixedBuffer;
                var dataPtr = dataBox.DataPointer;
                // Mapped rows may be padded to RowPitch bytes, so rows are copied one at a time
                // and packed to exactly _imageWidth * 4 bytes each.
                for (int i = 0; i < _imageHeight; i++)
                {
                    Utilities.CopyMemory(ptr, dataPtr, _imageWidth * 4);
                    dataPtr = IntPtr.Add(dataPtr, dataBox.RowPitch);
                    ptr = IntPtr.Add(ptr, _imageWidth * 4);
                }
            }
        }

        private void SaveBitmap(DataBox dataBox)
        {
            if (ScreenSnapshot == null)
            {
                // A 32bpp RGB bitmap keeps each pixel in memory as B, G, R and a fourth byte, the
                // same order as the B8G8R8A8 staging texture, so rows can be copied byte for byte.
                ScreenSnapshot = new Bitmap(_imageWidth, _imageHeight, PixelFormat.Format32bppRgb);
            }

            var boundsRect = new System.Drawing.Rectangle(0, 0, ScreenSnapshot.Width, ScreenSnapshot.Height);

            BitmapData mapDest = ScreenSnapshot.LockBits(boundsRect, ImageLockMode.WriteOnly, ScreenSnapshot.PixelFormat);

            try
            {
                var sourcePtr = dataBox.DataPointer;
                var destPtr = mapDest.Scan0;
                for (int y = 0; y < ScreenSnapshot.Height; y++)
                {
                    // Copy a single line
                    Utilities.CopyMemory(destPtr, sourcePtr, ScreenSnapshot.Width * 4);

                    // Advance pointers
                    sourcePtr = IntPtr.Add(sourcePtr, dataBox.RowPitch);
                    // Source and destination advance by their own row sizes, since the texture
                    // pitch and the bitmap stride can differ.
                    destPtr = IntPtr.Add(destPtr, mapDest.Stride);
                }
            }
            finally
            {
                ScreenSnapshot.UnlockBits(mapDest);
            }
        }

        private void UpdateScalingStructures(int scaleReduceFactor)
        {
            if (scaleReduceFactor == _reduceSizeFactor)
            {
                return;
            }

            // x & (x - 1) clears the lowest set bit, so it is zero for powers of two: 8 & 7 = 0
            // passes, 6 & 5 = 4 throws. Zero is rejected separately because 0 & -1 is also zero.
            if (scaleReduceFactor == 0 || (scaleReduceFactor & (scaleReduceFactor - 1)) != 0)
            {
                throw new ArgumentException("Scaling should be done only by power of 2", "scaleReduceFactor");
            }

            if (_smallerTexture != null)
            {
                _smallerTexture.Dispose();
                _smallerTexture = null;
            }
            if (_smallerTextureView != null)
            {
                _smallerTextureView.Dispose();
                _smallerTextureView = null;
            }
            if (_stagingTexture != null)
            {
                _stagingTexture.Dispose();
                _stagingTexture = null;
            }
            if (ScreenSnapshot != null)
            {
                ScreenSnapshot.Dispose();
                ScreenSnapshot = null;
            }
            ScreenSnapshotBytes = null;

            _reduceSizeFactor = scaleReduceFactor;
            // Reduced size rounded up, the same formula the other grabbers and the detector use:
            // height 1080 with factor 8 gives 1079 / 8 truncated to 134, plus one is 135.
            _imageHeight = (int)((ScreenRectangle.Height - 1) / _reduceSizeFactor) + 1;
            _imageWidth = (int)((ScreenRectangle.Width - 1) / _reduceSizeFactor) + 1;

            // Staging usage with CPU read access is what allows MapSubresource with MapMode.Read;
            // such a texture cannot be bound to the pipeline, hence no bind flags.
            var textureDescription = new Texture2DDescription
            {
                CpuAccessFlags = CpuAccessFlags.Read,
                BindFlags = BindFlags.None,
                Format = Format.B8G8R8A8_UNorm,
                Width = _imageWidth,
                Height = _imageHeight,
                OptionFlags = ResourceOptionFlags.None,
                MipLevels = 1,
                ArraySize = 1,
                SampleDescription = { Count = 1, Quality = 0 },
                Usage = ResourceUsage.Staging
            };

            _stagingTexture = new Texture2D(_device, textureDescription);

            // GenerateMips needs the render-target and shader-resource bind flags plus the
            // GenerateMipMaps option; four levels cover factors 1, 2, 4 and 8.
            var smallerTextureDescription = new Texture2DDescription
            {
                CpuAccessFlags = CpuAccessFlags.None,
                BindFlags = BindFlags.RenderTarget | BindFlags.ShaderResource,
                Format = Format.B8G8R8A8_UNorm,
                Width = (int)ScreenRectangle.Width,
                Height = (int)ScreenRectangle.Height,
                OptionFlags = ResourceOptionFlags.GenerateMipMaps,
                MipLevels = 4,
                ArraySize = 1,
                SampleDescription = { Count = 1, Quality = 0 },
                Usage = ResourceUsage.Default
            };

            _smallerTexture = new Texture2D(_device, smallerTextureDescription);
            _smallerTextureView = new ShaderResourceView(_device, _smallerTexture);
        }
    }
}
