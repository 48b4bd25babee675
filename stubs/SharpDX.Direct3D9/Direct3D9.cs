// Stands in for SharpDX.Direct3D9 (not served by the registry): the Direct3D 9 types the interaction core's
// DX9 screen grabber calls; this Direct3D reports no adapters.
using System;
using System.Collections.Generic;
using System.IO;

namespace SharpDX.Direct3D9
{
    public enum DeviceType
    {
        Hardware = 1,
        Reference = 2,
        Software = 3,
        NullReference = 4
    }

    [Flags]
    public enum CreateFlags
    {
        None = 0,
        SoftwareVertexProcessing = 0x20,
        HardwareVertexProcessing = 0x40
    }

    public enum SwapEffect
    {
        Discard = 1,
        Flip = 2,
        Copy = 3
    }

    public enum Format
    {
        Unknown = 0,
        A8R8G8B8 = 21,
        X8R8G8B8 = 22
    }

    public enum Pool
    {
        Default = 0,
        Managed = 1,
        SystemMemory = 2,
        Scratch = 3
    }

    public enum ImageFileFormat
    {
        Bmp = 0,
        Jpg = 1,
        Tga = 2,
        Png = 3
    }

    public class AdapterDetails
    {
        public string DeviceName { get; set; }

        public string Description { get; set; }
    }

    public class AdapterInformation
    {
        public int Adapter { get; set; }

        public AdapterDetails Details { get; set; }
    }

    /// <summary>
    /// The Direct3D 9 object. No display adapters are reported here.
    /// </summary>
    public class Direct3D : IDisposable
    {
        public IList<AdapterInformation> Adapters { get; } = new List<AdapterInformation>();

        public int AdapterCount => Adapters.Count;

        public void Dispose()
        {
        }
    }

    public class PresentParameters
    {
        public PresentParameters()
        {
        }

        public PresentParameters(int backBufferWidth, int backBufferHeight)
        {
            BackBufferWidth = backBufferWidth;
            BackBufferHeight = backBufferHeight;
        }

        public int BackBufferWidth { get; set; }

        public int BackBufferHeight { get; set; }

        public int BackBufferCount { get; set; }

        public bool Windowed { get; set; }

        public SwapEffect SwapEffect { get; set; }

        public int FullScreenRefreshRateInHz { get; set; }
    }

    /// <summary>
    /// A Direct3D 9 device; there is no adapter to create one on here.
    /// </summary>
    public class Device : IDisposable
    {
        public Device(Direct3D direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentParameters)
        {
            throw new NotSupportedException("Direct3D 9 is not available (SharpDX.Direct3D9 stand-in)");
        }

        public void GetFrontBufferData(int swapChain, Surface destinationSurface)
        {
            throw new NotSupportedException("Direct3D 9 is not available (SharpDX.Direct3D9 stand-in)");
        }

        public void Dispose()
        {
        }
    }

    public class Surface : IDisposable
    {
        public static Surface CreateOffscreenPlain(Device device, int width, int height, Format format, Pool pool)
        {
            throw new NotSupportedException("Direct3D 9 is not available (SharpDX.Direct3D9 stand-in)");
        }

        public static Stream ToStream(Surface surface, ImageFileFormat format)
        {
            throw new NotSupportedException("Direct3D 9 is not available (SharpDX.Direct3D9 stand-in)");
        }

        public void Dispose()
        {
        }
    }
}
