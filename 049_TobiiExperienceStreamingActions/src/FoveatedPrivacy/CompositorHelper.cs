/*
 * Builds a composition visual tree inside a desktop window: a full-size layer shows the
 * screen-shot provider's displaced surface, and above it a second layer shows another provider
 * surface through a circle-shaped mask. Start must run first to create the compositor and the
 * visuals. After that, MoveLens and SizeLens only change the stored lens position and size, and
 * UpdateLens hands both to the provider to redraw the circle surface. Stop disposes the visuals,
 * the target and the compositor.
 */
using System;
using System.Numerics;
using System.Runtime.InteropServices;
using Tobii.Experience.Streaming.Domain.Actions;
using Windows.UI.Composition;
using Windows.UI.Composition.Desktop;

namespace Tobii.Experience.Streaming.Actions.FoveatedPrivacy
{
    class CompositorHelper : ICompositorHelper
    {
        /// <summary>
        /// Supplies every surface the visuals draw and redraws the circle mask on UpdateLens.
        /// </summary>
        private readonly ISharpDXScreenShotProvider _screenShotProvider;
        private Compositor _compositor;
        private CompositionTarget _target;
        private SpriteVisual _content;
        private SpriteVisual _circleVisual;
        private ContainerVisual _root;

        /// <summary>
        /// Lens size in pixels, 200x100 times the scale; read when the mask surface is created and
        /// on every UpdateLens.
        /// </summary>
        private Vector2 _lensSize;
        /// <summary>
        /// Lens position last set by MoveLens; it stays (0,0) until the first call, so that is the
        /// position the mask is created with if Start runs first.
        /// </summary>
        private Vector2 _lensPos;

        public CompositorHelper(ISharpDXScreenShotProvider screenShotProvider)
        {
            _screenShotProvider = screenShotProvider;
        }

        /// <summary>
        /// Creating a Compositor needs a DispatcherQueue on the calling thread; lensScale sets the
        /// starting lens size for the mask.
        /// </summary>
        public void Start(IFoveatedWindow window, float lensScale)
        {
            _compositor = new Compositor();

            // true makes the target topmost, so the visuals draw above the window's own content.
            _target = CreateDesktopWindowTarget(_compositor, window.Handle, true);

            _root = _compositor.CreateContainerVisual();
            // A relative size of one keeps the root the same size as the window, which the
            // children's relative offsets and sizes depend on.
            _root.RelativeSizeAdjustment = Vector2.One;

            _target.Root = _root;

            // Create a brush to display our captured screen content
            var brush = _compositor.CreateSurfaceBrush();
            brush.HorizontalAlignmentRatio = 0.5f;
            brush.VerticalAlignmentRatio = 0.5f;

            brush.Stretch = CompositionStretch.Uniform; // scales to fit within the brush display area

            _content = _compositor.CreateSpriteVisual();

            _content.AnchorPoint = new Vector2(0.5f); // stick to middle of visual
            _content.RelativeOffsetAdjustment = new Vector3(0.5f, 0.5f, 0f); //adjust relative to the center of the parent visual

            _content.RelativeSizeAdjustment = Vector2.One; // full size of parent ContainerVisual

            brush.Surface = _screenShotProvider.CreateDisplacedSurface(_compositor);

            // Must run before the insertions below, because it creates _circleVisual.
            CreateCircleBrushes((int)window.ActualWidth, (int)window.ActualHeight, lensScale);

            _content.Brush = brush;

            // Each InsertAtTop places the visual above the existing children, so the masked circle
            // is drawn over the full-size content.
            _root.Children.InsertAtTop(_content);
            _root.Children.InsertAtTop(_circleVisual);
        }

        /// <summary>
        /// Disposes the children before the root, the target and the compositor, the reverse of
        /// creation; the null checks let it run when Start never did.
        /// </summary>
        public void Stop()
        {
            _circleVisual?.Dispose();
            _content?.Dispose();
            _root?.Dispose();
            _target?.Dispose();
            _compositor?.Dispose();
        }

        private void CreateCircleBrushes(int actualWidth, int actualHeight, float lensScale)
        {
            var surface = _screenShotProvider.CreateSurface(_compositor);

            var brush = _compositor.CreateSurfaceBrush();
            brush.HorizontalAlignmentRatio = 0.5f;
            brush.VerticalAlignmentRatio = 0.5f;

            brush.Stretch = CompositionStretch.Uniform;

            brush.Surface = surface;

            // The circle visual gets a fixed pixel size taken from the window rather than a
            // relative one, and the same size is passed to the mask surface as its area.
            var rect = new Vector2(actualWidth, actualHeight);

            // Sets _lensSize here so the mask surface is created with the starting scale.
            SizeLens(lensScale);

            var brushMask = _compositor.CreateSurfaceBrush();

            brushMask.Stretch = CompositionStretch.Uniform;

            brushMask.Surface = _screenShotProvider.CreateCircleSurface(_compositor, _lensPos, _lensSize, rect);

            // A mask brush shows its source only where the mask surface has alpha, which gives the
            // lens its shape.
            var maskBrush = _compositor.CreateMaskBrush();

            maskBrush.Source = brush;
            maskBrush.Mask = brushMask;

            _circleVisual = _compositor.CreateSpriteVisual();
            _circleVisual.Size = rect;
            _circleVisual.Brush = maskBrush;
        }

        public void SizeLens(float lensScale)
        {
            var v = new Vector2(lensScale, lensScale);

            // Example: scale 3.5 gives a 700x350 lens, and scale 7 gives 1400x700.
            _lensSize = new Vector2(200f, 100f) * v;
        }

        public void MoveLens(Tobii.Tech.NETCommon.Mathematics.Vector2 lensPosition)
        {
            // Only stores the position, converted to float; nothing is redrawn until UpdateLens.
            _lensPos = new Vector2((float)lensPosition.X, (float)lensPosition.Y);
        }

        public void UpdateLens()
        {
            // Sends both stored values in one call, so callers set the position and the size first
            // and then call this.
            _screenShotProvider.UpdateCircleSurface(_lensPos, _lensSize);
        }

        private CompositionTarget CreateDesktopWindowTarget(Compositor compositor, IntPtr hwnd, bool isTopmost)
        {
            // The Compositor exposes this COM interface for binding to a window handle; the cast
            // assumes the object supports it.
            var interop = compositor as ICompositorDesktopInterop;
            return interop.CreateDesktopWindowTarget(hwnd, isTopmost);
        }

        /// <summary>
        /// Declaration the runtime uses to query the Compositor for the desktop interop interface;
        /// the GUID is its COM identity.
        /// </summary>
        [ComImport]
        [Guid("29E691FA-4567-4DCA-B319-D0F207EB6807")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [ComVisible(true)]

        interface ICompositorDesktopInterop
        {
            DesktopWindowTarget CreateDesktopWindowTarget(IntPtr hwnd, bool isTopmost);
        }
    }
}
