using System;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Threading;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Direct3D;
using SharpDX.DXGI;
using Tobii.Experience.Logging.Abstractions;
using Windows.Graphics.DirectX;
using Windows.UI.Composition;
using D3D11 = SharpDX.Direct3D11;

namespace Tobii.Experience.Streaming.Actions.FoveatedPrivacy
{
    /// <summary>
    /// Captures the primary screen with DXGI desktop duplication and draws it into composition
    /// surfaces: the screen as it is, the screen displaced (shifted so that it cannot be read), and
    /// the lens mask (an opaque oval on a transparent surface). Frames are taken on a capture thread
    /// between Start and Stop.
    /// </summary>
    internal sealed class SharpDXScreenShotProvider : ISharpDXScreenShotProvider
    {
        /// <summary>
        /// How far the displaced image is shifted, in pixels along both axes.
        /// </summary>
        private const float Displacement = 24f;

        private readonly object _lock = new object();
        private D3D11.Device _d3dDevice;
        private SharpDX.Direct2D1.Device _d2dDevice;
        private OutputDuplication _duplication;
        private D3D11.Texture2D _frame;
        private CompositionGraphicsDevice _graphicsDevice;
        private CompositionDrawingSurface _surface;
        private CompositionDrawingSurface _displacedSurface;
        private CompositionDrawingSurface _circleSurface;
        private Vector2 _circlePosition;
        private Vector2 _circleSize;
        private Thread _captureThread;
        private volatile bool _capturing;

        public void Start()
        {
            lock (_lock)
            {
                _d3dDevice = new D3D11.Device(DriverType.Hardware, D3D11.DeviceCreationFlags.BgraSupport);
                using (var dxgiDevice = _d3dDevice.QueryInterface<SharpDX.DXGI.Device>())
                {
                    _d2dDevice = new SharpDX.Direct2D1.Device(dxgiDevice);
                    using (var adapter = dxgiDevice.Adapter)
                    using (var output = adapter.GetOutput(0))
                    using (var output1 = output.QueryInterface<Output1>())
                    {
                        _duplication = output1.DuplicateOutput(_d3dDevice);
                        var bounds = output.Description.DesktopBounds;
                        _frame = new D3D11.Texture2D(_d3dDevice, new D3D11.Texture2DDescription
                        {
                            Width = bounds.Right - bounds.Left,
                            Height = bounds.Bottom - bounds.Top,
                            MipLevels = 1,
                            ArraySize = 1,
                            Format = Format.B8G8R8A8_UNorm,
                            SampleDescription = new SampleDescription(1, 0),
                            Usage = D3D11.ResourceUsage.Default,
                            BindFlags = D3D11.BindFlags.RenderTarget | D3D11.BindFlags.ShaderResource
                        });
                    }
                }
            }

            _capturing = true;
            _captureThread = new Thread(CaptureLoop) { IsBackground = true, Name = "Foveated privacy capture" };
            _captureThread.Start();
        }

        public void Stop()
        {
            _capturing = false;
            _captureThread?.Join();
            _captureThread = null;
            lock (_lock)
            {
                _surface = _displacedSurface = _circleSurface = null;
                _graphicsDevice?.Dispose();
                _graphicsDevice = null;
                Utilities.Dispose(ref _frame);
                Utilities.Dispose(ref _duplication);
                Utilities.Dispose(ref _d2dDevice);
                Utilities.Dispose(ref _d3dDevice);
            }
        }

        public ICompositionSurface CreateSurface(Compositor compositor)
        {
            lock (_lock) return _surface = CreateScreenSizedSurface(compositor);
        }

        public ICompositionSurface CreateDisplacedSurface(Compositor compositor)
        {
            lock (_lock) return _displacedSurface = CreateScreenSizedSurface(compositor);
        }

        public ICompositionSurface CreateCircleSurface(Compositor compositor, Vector2 position, Vector2 lensSize, Vector2 screenSize)
        {
            lock (_lock)
            {
                _circleSurface = GraphicsDevice(compositor).CreateDrawingSurface(new Windows.Foundation.Size(screenSize.X, screenSize.Y),
                    DirectXPixelFormat.B8G8R8A8UIntNormalized, DirectXAlphaMode.Premultiplied);
            }
            UpdateCircleSurface(position, lensSize);
            return _circleSurface;
        }

        public void UpdateCircleSurface(Vector2 position, Vector2 lensSize)
        {
            lock (_lock)
            {
                _circlePosition = position;
                _circleSize = lensSize;
                Draw(_circleSurface, context =>
                {
                    context.Clear(RawColor4Adapter(0, 0, 0, 0));
                    using (var brush = new SolidColorBrush(context, RawColor4Adapter(1, 1, 1, 1)))
                    {
                        context.FillEllipse(new Ellipse(new SharpDX.Mathematics.Interop.RawVector2(_circlePosition.X, _circlePosition.Y),
                            _circleSize.X / 2, _circleSize.Y / 2), brush);
                    }
                });
            }
        }

        private void CaptureLoop()
        {
            while (_capturing)
            {
                try
                {
                    SharpDX.DXGI.Resource desktopResource;
                    try
                    {
                        _duplication.AcquireNextFrame(100, out _, out desktopResource);
                    }
                    catch (SharpDXException e) when (e.ResultCode.Code == SharpDX.DXGI.ResultCode.WaitTimeout.Result.Code)
                    {
                        continue;
                    }
                    using (desktopResource)
                    using (var texture = desktopResource.QueryInterface<D3D11.Texture2D>())
                    {
                        lock (_lock)
                        {
                            _d3dDevice.ImmediateContext.CopyResource(texture, _frame);
                            DrawFrame(_surface, Vector2.Zero);
                            DrawFrame(_displacedSurface, new Vector2(Displacement, Displacement));
                        }
                    }
                    _duplication.ReleaseFrame();
                }
                catch (SharpDXException e)
                {
                    this.LogError("Screen capture failed", e);
                    _capturing = false;
                }
            }
        }

        private void DrawFrame(CompositionDrawingSurface surface, Vector2 offset)
        {
            Draw(surface, context =>
            {
                using (var dxgiSurface = _frame.QueryInterface<Surface>())
                using (var bitmap = new Bitmap1(context, dxgiSurface))
                {
                    context.DrawBitmap(bitmap, new SharpDX.Mathematics.Interop.RawRectangleF(offset.X, offset.Y,
                        offset.X + _frame.Description.Width, offset.Y + _frame.Description.Height), 1f, BitmapInterpolationMode.Linear);
                }
            });
        }

        /// <summary>
        /// Draws into a composition surface through its Direct2D device context.
        /// </summary>
        private static void Draw(CompositionDrawingSurface surface, Action<DeviceContext> draw)
        {
            if (!((object)surface is ICompositionDrawingSurfaceInterop interop))
            {
                return;
            }
            var iid = typeof(DeviceContext).GUID;
            interop.BeginDraw(IntPtr.Zero, ref iid, out var contextPointer, out var offset);
            try
            {
                using (var context = new DeviceContext(contextPointer))
                {
                    context.Transform = new SharpDX.Mathematics.Interop.RawMatrix3x2(1, 0, 0, 1, offset.X, offset.Y);
                    draw(context);
                }
            }
            finally
            {
                interop.EndDraw();
            }
        }

        private CompositionDrawingSurface CreateScreenSizedSurface(Compositor compositor)
        {
            var description = _frame.Description;
            return GraphicsDevice(compositor).CreateDrawingSurface(new Windows.Foundation.Size(description.Width, description.Height),
                DirectXPixelFormat.B8G8R8A8UIntNormalized, DirectXAlphaMode.Premultiplied);
        }

        private CompositionGraphicsDevice GraphicsDevice(Compositor compositor)
        {
            if (_graphicsDevice == null)
            {
                // The compositor makes its graphics device from the Direct2D device, so surfaces
                // hand out Direct2D device contexts to draw with.
                var interop = (ICompositorInterop)(object)compositor;
                _graphicsDevice = interop.CreateGraphicsDevice(_d2dDevice.NativePointer);
            }
            return _graphicsDevice;
        }

        private static SharpDX.Mathematics.Interop.RawColor4 RawColor4Adapter(float r, float g, float b, float a) =>
            new SharpDX.Mathematics.Interop.RawColor4(r, g, b, a);

        [StructLayout(LayoutKind.Sequential)]
        private struct InteropPoint
        {
            public int X;
            public int Y;
        }

        [ComImport]
        [Guid("25297D5C-3AD4-4C9C-B5CF-E36A38512330")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ICompositorInterop
        {
            ICompositionSurface CreateCompositionSurfaceForHandle(IntPtr swapChain);
            ICompositionSurface CreateCompositionSurfaceForSwapChain(IntPtr swapChain);
            CompositionGraphicsDevice CreateGraphicsDevice(IntPtr renderingDevice);
        }

        [ComImport]
        [Guid("FD04E6E3-FE0C-4C3C-AB19-A07601A576EE")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ICompositionDrawingSurfaceInterop
        {
            void BeginDraw(IntPtr updateRect, ref Guid iid, out IntPtr updateObject, out InteropPoint updateOffset);
            void EndDraw();
            void Resize(InteropPoint sizePixels);
            void Scroll(IntPtr scrollRect, IntPtr clipRect, int offsetX, int offsetY);
            void ResumeDraw();
            void SuspendDraw();
        }
    }
}
