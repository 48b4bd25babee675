namespace Tobii.Tech.NETCommon.Interop
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A facade class wrapping the Gdi32 dll
    /// </summary>
    public abstract class Gdi32Facade
    {
        public abstract bool BitBlt(IntPtr hdcDest, int xDest, int yDest, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, CopyPixelOperation rop);

        public abstract IntPtr CreateCompatibleBitmap(IntPtr hdc, int width, int height);

        public abstract IntPtr CreateCompatibleDC(IntPtr hdc);

        public abstract bool DeleteDC(IntPtr hdc);

        public abstract bool DeleteObject(IntPtr hObject);

        /// <returns>The object previously selected into the device context</returns>
        public abstract IntPtr SelectObject(IntPtr hdc, IntPtr hObject);
    }

    /// <summary>
    /// A implementation for the Gdi32 dll
    /// </summary>
    public sealed class Gdi32 : Gdi32Facade
    {
        private const string Dll = "gdi32.dll";

        [DllImport(Dll, EntryPoint = "BitBlt", SetLastError = true)]
        private static extern bool DoBitBlt(IntPtr hdcDest, int xDest, int yDest, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, CopyPixelOperation rop);

        [DllImport(Dll, EntryPoint = "CreateCompatibleBitmap")]
        private static extern IntPtr DoCreateCompatibleBitmap(IntPtr hdc, int width, int height);

        [DllImport(Dll, EntryPoint = "CreateCompatibleDC", SetLastError = true)]
        private static extern IntPtr DoCreateCompatibleDC(IntPtr hdc);

        [DllImport(Dll, EntryPoint = "DeleteDC")]
        private static extern bool DoDeleteDC(IntPtr hdc);

        [DllImport(Dll, EntryPoint = "DeleteObject")]
        private static extern bool DoDeleteObject(IntPtr hObject);

        [DllImport(Dll, EntryPoint = "SelectObject")]
        private static extern IntPtr DoSelectObject(IntPtr hdc, IntPtr hObject);

        public override bool BitBlt(IntPtr hdcDest, int xDest, int yDest, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, CopyPixelOperation rop) =>
            DoBitBlt(hdcDest, xDest, yDest, width, height, hdcSrc, xSrc, ySrc, rop);

        public override IntPtr CreateCompatibleBitmap(IntPtr hdc, int width, int height) => DoCreateCompatibleBitmap(hdc, width, height);

        public override IntPtr CreateCompatibleDC(IntPtr hdc) => DoCreateCompatibleDC(hdc);

        public override bool DeleteDC(IntPtr hdc) => DoDeleteDC(hdc);

        public override bool DeleteObject(IntPtr hObject) => DoDeleteObject(hObject);

        public override IntPtr SelectObject(IntPtr hdc, IntPtr hObject) => DoSelectObject(hdc, hObject);
    }
}
