/*
 * Signals the engine's global wake event if some process has already created it. It returns false
 * and creates nothing when the event does not exist. The handle it opens is disposed right after
 * Set.
 */
using System;
using System.Security.AccessControl;
using System.Threading;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.EyeX.Common
{
    public static class EyeXUtils
    {
        public const String EngineProcessName = "Tobii.EyeX.Engine";
        public const String EngineExeName = "Tobii.EyeX.Engine.exe";

        public static bool TryWakeEngine()
        {
            EventWaitHandle wake;
            bool wokenUpEyeX = EventWaitHandle.TryOpenExisting(
                "Global\\WakeupEngine", 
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
