// Stands in for the Windows Runtime visual layer (Windows.UI.Composition, Windows.UI.Composition.Desktop):
// a compositor that builds a tree of visuals and brushes. Nothing is drawn on this machine; the tree
// only holds what is set on it.
using System;
using System.Collections.Generic;
using System.Numerics;

namespace Windows.UI.Composition
{
    public interface ICompositionSurface
    {
    }

    public enum CompositionStretch
    {
        None = 0,
        Fill = 1,
        Uniform = 2,
        UniformToFill = 3
    }

    public class CompositionObject : IDisposable
    {
        internal CompositionObject(Compositor compositor)
        {
            Compositor = compositor;
        }

        public Compositor Compositor { get; }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public class Compositor : IDisposable
    {
        public Compositor()
        {
        }

        public ContainerVisual CreateContainerVisual() => new ContainerVisual(this);
        public SpriteVisual CreateSpriteVisual() => new SpriteVisual(this);
        public CompositionSurfaceBrush CreateSurfaceBrush() => new CompositionSurfaceBrush(this);
        public CompositionMaskBrush CreateMaskBrush() => new CompositionMaskBrush(this);

        public void Dispose()
        {
        }
    }

    public class CompositionTarget : CompositionObject
    {
        internal CompositionTarget(Compositor compositor) : base(compositor)
        {
        }

        public Visual Root { get; set; }
    }

    public class CompositionBrush : CompositionObject
    {
        internal CompositionBrush(Compositor compositor) : base(compositor)
        {
        }
    }

    public sealed class CompositionSurfaceBrush : CompositionBrush
    {
        internal CompositionSurfaceBrush(Compositor compositor) : base(compositor)
        {
        }

        public ICompositionSurface Surface { get; set; }
        public CompositionStretch Stretch { get; set; } = CompositionStretch.Fill;
        public float HorizontalAlignmentRatio { get; set; } = 0.5f;
        public float VerticalAlignmentRatio { get; set; } = 0.5f;
    }

    public sealed class CompositionMaskBrush : CompositionBrush
    {
        internal CompositionMaskBrush(Compositor compositor) : base(compositor)
        {
        }

        public CompositionBrush Source { get; set; }
        public CompositionBrush Mask { get; set; }
    }

    public class Visual : CompositionObject
    {
        internal Visual(Compositor compositor) : base(compositor)
        {
        }

        public Vector2 Size { get; set; }
        public Vector2 AnchorPoint { get; set; }
        public Vector2 RelativeSizeAdjustment { get; set; }
        public Vector3 RelativeOffsetAdjustment { get; set; }
        public Vector3 Offset { get; set; }
    }

    public class ContainerVisual : Visual
    {
        internal ContainerVisual(Compositor compositor) : base(compositor)
        {
        }

        public VisualCollection Children { get; } = new VisualCollection();
    }

    public sealed class SpriteVisual : ContainerVisual
    {
        internal SpriteVisual(Compositor compositor) : base(compositor)
        {
        }

        public CompositionBrush Brush { get; set; }
    }

    /// <summary>
    /// Children in drawing order: the last one is drawn on top.
    /// </summary>
    public sealed class VisualCollection : IEnumerable<Visual>
    {
        private readonly List<Visual> _visuals = new List<Visual>();

        public int Count => _visuals.Count;

        public void InsertAtTop(Visual visual) => _visuals.Add(visual);
        public void InsertAtBottom(Visual visual) => _visuals.Insert(0, visual);
        public void Remove(Visual visual) => _visuals.Remove(visual);
        public void RemoveAll() => _visuals.Clear();

        public IEnumerator<Visual> GetEnumerator() => _visuals.GetEnumerator();
        global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Windows.UI.Composition.Desktop
{
    public sealed class DesktopWindowTarget : CompositionTarget
    {
        internal DesktopWindowTarget(Compositor compositor, IntPtr hwnd, bool isTopmost) : base(compositor)
        {
            Hwnd = hwnd;
            IsTopmost = isTopmost;
        }

        public IntPtr Hwnd { get; }
        public bool IsTopmost { get; }
    }
}

namespace Windows.UI.Composition
{
    /// <summary>
    /// Makes drawing surfaces; on Windows it is made from a Direct3D or Direct2D device through
    /// the compositor's interop interface.
    /// </summary>
    public sealed class CompositionGraphicsDevice : CompositionObject
    {
        internal CompositionGraphicsDevice(Compositor compositor) : base(compositor)
        {
        }

        public CompositionDrawingSurface CreateDrawingSurface(Windows.Foundation.Size sizePixels,
            Windows.Graphics.DirectX.DirectXPixelFormat pixelFormat, Windows.Graphics.DirectX.DirectXAlphaMode alphaMode) =>
            new CompositionDrawingSurface(Compositor, sizePixels, pixelFormat, alphaMode);
    }

    public class CompositionDrawingSurface : CompositionObject, ICompositionSurface
    {
        internal CompositionDrawingSurface(Compositor compositor, Windows.Foundation.Size size,
            Windows.Graphics.DirectX.DirectXPixelFormat pixelFormat, Windows.Graphics.DirectX.DirectXAlphaMode alphaMode) : base(compositor)
        {
            Size = size;
            PixelFormat = pixelFormat;
            AlphaMode = alphaMode;
        }

        public Windows.Foundation.Size Size { get; }
        public Windows.Graphics.DirectX.DirectXPixelFormat PixelFormat { get; }
        public Windows.Graphics.DirectX.DirectXAlphaMode AlphaMode { get; }
    }
}

namespace Windows.Graphics.DirectX
{
    public enum DirectXPixelFormat
    {
        Unknown = 0,
        B8G8R8A8UIntNormalized = 87
    }

    public enum DirectXAlphaMode
    {
        Unspecified = 0,
        Premultiplied = 1,
        Straight = 2,
        Ignore = 3
    }
}

namespace Windows.Foundation
{
    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }
}
