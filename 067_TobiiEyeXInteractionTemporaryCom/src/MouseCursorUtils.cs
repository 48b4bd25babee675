namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows;
    using Tobii.Tech.NETCommon.Interop;
    using Tobii.Tech.NETCommon.Logging;

    /// <summary>
    /// Utility class for Cursor functionality.
    /// </summary>
    public static class MouseCursorUtils
    {
        /// <summary>
        /// Get the cursor position
        /// </summary>
        public static Win32Point GetCursorPosition()
        {
            // NOTE: This "double" log is necessary due to implicit casting to Point as `out` to `return`
            if (!User32.GetCursorPos(out var point))
            {
                // On failure the error is logged and the point is returned as the call left it.
                point.LogInfo(String.Format("GetCursorPos error; code: {0}", Marshal.GetLastWin32Error()));
            }

            return point;
        }

        /// <summary>
        /// Set the cursor position.
        /// </summary>
        public static bool SetCursorPosition(Point point)
        {
            // Coordinates are truncated toward zero. For example, 10.7 becomes 10 and -0.5 becomes
            // 0.
            return User32.SetCursorPos((int)point.X, (int)point.Y);
        }

        /// <summary>
        /// Get the cursor position (physical).
        /// </summary>
        public static Win32Point GetPhysicalCursorPosition()
        {
            var result = new Win32Point();
            User32.GetPhysicalCursorPos(ref result);
            return result;
        }

        /// <summary>
        /// Set the cursor position (physical).
        /// </summary>
        public static bool SetPhysicalCursorPosition(Point point)
        {
            // Uses the same truncation as SetCursorPosition.
            return User32.SetPhysicalCursorPos((int)point.X, (int)point.Y);
        }

        /// <summary>
        /// Set the IDC_ARROW cursor from a file.
        /// </summary>
        public static void SetCursor(string filename)
        {
            // Idc arrow
            SetCursor(filename, User32Facade.SystemCursorId.Arrow);
        }

        /// <summary>
        /// Set a cursor from a file.
        /// </summary>
        public static void SetCursor(string filename, params User32Facade.SystemCursorId[] cursorId)
        {
            // Disposing the wrapper is fine because SetCursor passes copies of the handle.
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

        /// <summary>
        /// Set a cursor.
        /// </summary>
        public static void SetCursor(System.Windows.Forms.Cursor cursor, params User32Facade.SystemCursorId[] cursorId)
        {
            foreach (var id in cursorId)
            {
                // SetSystemCursor destroys the handle it receives. Each id therefore gets its own
                // copy, and the caller's cursor stays usable.
                User32.SetSystemCursor(cursor.CopyHandle(), (uint)id);
            }
        }

        /// <summary>
        /// Set all cursors from a file.
        /// </summary>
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

        /// <summary>
        /// Set all cursors to one.
        /// </summary>
        public static void SetAllCursors(System.Windows.Forms.Cursor cursor)
        {
            // Every value of the enum is replaced, so adding a member extends what this covers.
            foreach (User32Facade.SystemCursorId id in Enum.GetValues(typeof(User32Facade.SystemCursorId)))
            {
                SetCursor(cursor, id);
            }
        }

        /// <summary>
        /// Reset all default cursors.
        /// </summary>
        public static void ResetAllDefaultCursors()
        {
            // SPI_SETCURSORS https://msdn.microsoft.com/en-us/library/windows/desktop/ms724947%28v=vs.85%29.aspx
            if (!User32.SystemParametersInfo(0x0057, 0, null, 0))
            {
                // new Win32Exception() picks up the last Win32 error code from the failed call.
                typeof(MouseCursorUtils).LogWarning("Failed to reset mouse cursor", new Win32Exception());
            }
        }

        /// <summary>
        /// Destroys a cursor handle loaded from a file.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DestroyCursor(IntPtr hCursor);

        /// <summary>
        /// One interop instance is shared by all the static methods.
        /// </summary>
        private static readonly User32 User32 = new User32();
    }
}
