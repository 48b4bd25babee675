/*
 * Wraps User32 calls that read and move the cursor and replace system cursors. Cursors can come
 * from a file or a Cursor object, and can go to chosen system cursor ids or to every
 * SystemCursorId value. ResetAllDefaultCursors reloads the system defaults through
 * SystemParametersInfo with SPI_SETCURSORS.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using static Tobii.Tech.NETCommon.Interop.User32Facade;

namespace Tobii.EyeX.Common.Utils
{
    public static class MouseCursorUtils
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(MouseCursorUtils));
        private static readonly User32 User32 = new User32();

        /// <summary>
        /// This is the SystemParametersInfo action that reloads the system cursors.
        /// </summary>
        private const uint SPI_SETCURSORS = 0x0057;

        public static Win32Point GetCursorPosition()
        {
            Win32Point point;
            // On failure, the Win32 error code is logged and the point is still returned.
            if (!User32.GetCursorPos(out point))
            {
                var errorCode = Marshal.GetLastWin32Error();
                Log.InfoFormat("GetCursorPos error; code: {0}", errorCode);
            }
            return point;
        }

        public static bool SetCursorPosition(Point point)
        {
            // The int casts truncate toward zero, so 10.7 becomes 10.
            return User32.SetCursorPos((int)point.X, (int)point.Y);
        }

        /// <summary>
        /// Unlike GetCursorPosition, this ignores the call's result, and p starts as the default
        /// point.
        /// </summary>
        public static Win32Point GetPhysicalCursorPosition()
        {
            Win32Point p = default(Win32Point);
            User32.GetPhysicalCursorPos(ref p);
            return p;
        }

        public static bool SetPhysicalCursorPosition(Point point)
        {
            return User32.SetPhysicalCursorPos((int)point.X, (int)point.Y);
        }

        public static void SetCursor(string filename)
        {
            SetCursor(filename, SystemCursorId.OCR_NORMAL);
        }

        public static void SetCursor(string filename, params SystemCursorId[] cursorId)
        {
            // The file handle is destroyed in finally, after every id has received its own copy,
            // so it is released even if setting a cursor throws.
            using (var cursor = new System.Windows.Forms.Cursor(User32.LoadCursorFromFile(filename)))
            {
                try
                {
                    SetCursor(cursor, cursorId);
                }
                finally
                {
                    DestroyCursor(cursor.Handle);
                }
            }
        }

        public static void SetCursor(System.Windows.Forms.Cursor cursor, params SystemCursorId[] cursorId)
        {
            foreach (var id in cursorId)
                User32.SetSystemCursor(cursor.CopyHandle(), (UInt32)id);
        }

        public static void SetAllCursors(string filename)
        {
            using (var cursor = new System.Windows.Forms.Cursor(User32.LoadCursorFromFile(filename)))
            {
                try
                {
                    SetAllCursors(cursor);
                }
                finally
                {
                    DestroyCursor(cursor.Handle);
                }
            }
        }

        public static void SetAllCursors(System.Windows.Forms.Cursor cursor)
        {
            // Every value defined in SystemCursorId is replaced, with one SetSystemCursor call per
            // value.
            foreach (SystemCursorId value in Enum.GetValues(typeof(SystemCursorId)))
                SetCursor(cursor, value);
        }

        public static void ResetAllDefaultCursors()
        {
            // The parameterless Win32Exception picks up the last Win32 error for the log message.
            if (!User32.SystemParametersInfo(SPI_SETCURSORS, 0, (System.Text.StringBuilder)null, 0))
                typeof(MouseCursorUtils).LogWarning("Failed to reset mouse cursor", new Win32Exception());
        }

        /// <summary>
        /// A cursor built from a raw handle does not own it, so the handle loaded from a file is
        /// destroyed here.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DestroyCursor(IntPtr hCursor);
    }
}
