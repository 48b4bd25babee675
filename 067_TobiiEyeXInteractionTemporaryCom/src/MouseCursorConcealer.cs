/*
 * Hides the system mouse cursor by replacing every system cursor with a transparent one loaded
 * from an embedded resource, and restores the defaults on request. The hidden flag and the lock
 * are static, so all instances share them. HiddenChanged fires only when the flag actually flips.
 */
namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    using System;
    using Tobii.Tech.NETCommon.Logging;

    /// <summary>
    /// Class to manage hiding (and restoring) the system mouse cursor.
    /// </summary>
    public class MouseCursorConcealer
    {
        /// <summary>
        /// Raised when the hiding status has changed
        /// </summary>
        public static event EventHandler HiddenChanged = delegate { };

        /// <summary>
        /// Shared by all instances, so concurrent conceal and restore calls take turns around the
        /// check and update of the hidden flag.
        /// </summary>
        private static readonly object Lock = new object();

        private static bool _isMouseCursorHidden;

        /// <summary>
        /// Whether the mouse cursor is currently hidden or not.
        /// </summary>
        public static bool IsMouseCursorHidden
        {
            get { return _isMouseCursorHidden; }
            private set
            {
                // Skipping equal values stops HiddenChanged from firing twice for the same state.
                // The event has a null sender because the property is static.
                if (_isMouseCursorHidden == value)
                {
                    return;
                }

                _isMouseCursorHidden = value;
                HiddenChanged(null, null);
            }
        }

        /// <summary>
        /// Hides the mouse cursor.
        /// </summary>
        public void ConcealCursor()
        {
            lock (Lock)
            {
                if (IsMouseCursorHidden)
                {
                    return;
                }

                var transparentCursorResource = System.Windows.Application.GetResourceStream(new Uri("/Tobii.EyeX.Interaction.TemporaryCommon;component/transparent.cur", UriKind.Relative));
                if (transparentCursorResource != null)
                {
                    // The loaded cursor is disposed after the call, because SetCursor hands the
                    // system copied handles through CopyHandle.
                    using (var loadedTransparentCursor = new System.Windows.Forms.Cursor(transparentCursorResource.Stream))
                    {
                        MouseCursorUtils.SetAllCursors(loadedTransparentCursor);
                    }
                }
                else
                {
                    this.LogWarning("Failed loading transparent cursor");
                }

                // The flag is set even when the resource failed to load, so a later
                // RestoreMouseCursor still resets the default cursors.
                IsMouseCursorHidden = true;

                this.LogInfo("Mouse Cursor hidden");
            }
        }

        /// <summary>
        /// Restore the mouse cursor.
        /// </summary>
        public void RestoreMouseCursor()
        {
            lock (Lock)
            {
                if (!IsMouseCursorHidden)
                {
                    return;
                }

                MouseCursorUtils.ResetAllDefaultCursors();
                IsMouseCursorHidden = false;
                this.LogInfo("Mouse Cursors restored");
            }
        }
    }
}
