/*
 * Holds the names of the global events, processes and executables used to reach the interaction
 * process. TryWakeEyeXInteraction signals that process's wake event only if some process has
 * already created it.
 */
using System;
using System.Security.AccessControl;
using System.Threading;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.EyeX.Common
{
    public static class EyeXInteractionConstants
    {
        public const String TerminateEyeXTray = @"Global\TerminateTray";
        public const String TerminateEyeXInteraction = @"Global\TerminateGxWindows";

        public const String ProcessName = "Tobii.EyeX.Interaction";
        public const String ExeName = "Tobii.EyeX.Interaction.exe";

        public const String WakeUpEyeXInteractionEvent = @"Global\WakeupEyeXInteraction";

        public const String TrayProcessName = "Tobii.EyeX.Tray";
        public const String TrayProcessFileName = "Tobii.EyeX.Tray.exe";

        public static string GetExePath()
        {
            return AppPathHelper.GetAppPath(ExeName);
        }

        public static bool TryWakeEyeXInteraction()
        {
            EventWaitHandle wake;
            // TryOpenExisting returns false and creates nothing when no event of that name exists.
            // In that case the method returns false without signalling. Modify access is enough to
            // call Set.
            bool wokenUpEyeX = EventWaitHandle.TryOpenExisting(
                WakeUpEyeXInteractionEvent,
                EventWaitHandleRights.Modify,
                out wake);

            if (wokenUpEyeX)
            {
                using (wake)
                {
                    wake.Set();
                }
                return true;
            }

            return false;
        }
    }
}
