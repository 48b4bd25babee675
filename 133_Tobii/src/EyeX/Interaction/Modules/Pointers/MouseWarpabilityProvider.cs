using System.Runtime.InteropServices;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Interaction.Core.Input.Mouse;

namespace Tobii.EyeX.Interaction.Modules.Pointers
{
    /// <summary>
    /// Reports whether the pointer may currently be moved to the gaze point: the cursor must be
    /// showing and the shell must not report a state that blocks it.
    /// </summary>
    internal class MouseWarpabilityProvider : IMouseWarpabilityProvider
    {
        #region PInvoke

        [DllImport("shell32.dll")]
        static extern int SHQueryUserNotificationState(out QUERY_USER_NOTIFICATION_STATE quns);

        enum QUERY_USER_NOTIFICATION_STATE
        {
            NotPresent = 1,             // A user is not present.
            Busy = 2,                   // The user is busy. For example, a full-screen application may be running.
            RunningDirect3dFullScreen = 3,  // A full-screen Direct3D application is running.
            PresentationMode = 4,       // Presentation mode is on. Presentation mode can be entered or exited by using the Windows Mobility Center, which runs PresentationSettings.exe.
            AcceptsNotifications = 5,         // No full-screen application is running or the shell is not busy.
            QuietTime = 6,              // Quiet time as defined by the Quiet Hours feature. Quiet hours are a period of time during which user notifications are not displayed.
        }

        #endregion

        private readonly User32Facade _user32 = new User32();

        public bool IsMouseWarpable()
        {
            // Both checks must pass; a failed query in either one counts as not warpable.
            return IsMousePointerVisible() && IsNotificationStateActive();
        }

        private bool IsMousePointerVisible()
        {
            User32Facade.CURSORINFO cursorInfo = new User32Facade.CURSORINFO();
            // cbSize must be set to the struct size before the call, or GetCursorInfo rejects the
            // struct.
            cursorInfo.cbSize = Marshal.SizeOf(typeof(User32Facade.CURSORINFO));

            // If the cursor info cannot be read, the pointer is treated as hidden, so warping is
            // refused.
            if (!_user32.GetCursorInfo(out cursorInfo))
            {
                return false;
            }

            // Only an exact flag value of 1 counts as visible; any other flag combination returns
            // false.
            return cursorInfo.flags == 1; // Cursor is displayed. see reference here: http://msdn.microsoft.com/en-us/library/windows/desktop/ms648396(v=vs.85).aspx
        }

        // Properties such as a busy state can prevent being able to find and set the cursor
        // pos, or prevent this restoration logic, or prevent the mouse teleport behavior.
        private static bool IsNotificationStateActive()
        {
            QUERY_USER_NOTIFICATION_STATE state;
            // A nonzero HRESULT means the state is unknown, which blocks warping. QuietTime and
            // AcceptsNotifications are the only states that still allow it.
            return 
                (SHQueryUserNotificationState(out state) == 0) &&
                (state != QUERY_USER_NOTIFICATION_STATE.Busy) && 
                (state != QUERY_USER_NOTIFICATION_STATE.NotPresent) && 
                (state != QUERY_USER_NOTIFICATION_STATE.PresentationMode) && 
                (state != QUERY_USER_NOTIFICATION_STATE.RunningDirect3dFullScreen);
        }
    }
}
