namespace Tobii.GazeSelection.Common.Mouse
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The system mouse cursor, which gaze interaction may leave hidden.
    /// </summary>
    public interface ITransparentCursor : IDisposable
    {
        /// <summary>
        /// Brings back the user's system cursors.
        /// </summary>
        void RestoreDefaultCursor();
    }

    public class TransparentCursor : ITransparentCursor
    {
        private const uint SpiSetCursors = 0x0057;

        public void RestoreDefaultCursor()
        {
            SystemParametersInfo(SpiSetCursors, 0, IntPtr.Zero, 0);
        }

        public void Dispose()
        {
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SystemParametersInfo(uint action, uint param, IntPtr vparam, uint winIni);
    }
}
