/*
 * Tells an eye tracking session whether the Windows session is unlocked. It reports unlocked at
 * construction and then follows lock and unlock switch events, ignoring every other switch reason.
 */
using System.ServiceModel;
using Microsoft.Win32;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.EyeTracking
{
    public class EyeTrackingSessionHandler
    {
        public EyeTrackingSessionHandler(IEyeTrackingSession eyeTrackingSession)
        {
            // The session is assumed to be unlocked when the handler is built, since no switch
            // event has arrived yet.
            eyeTrackingSession.SetSessionUnlocked(true);

            SystemEvents.SessionSwitch += (s, args) =>
                {
                    switch (args.Reason)
                    {
                        case SessionSwitchReason.SessionLock:
                            this.LogInfo("Session locked.");
                            eyeTrackingSession.SetSessionUnlocked(false);
                            break;
                        case SessionSwitchReason.SessionUnlock:
                            this.LogInfo("Session unlocked.");
                            eyeTrackingSession.SetSessionUnlocked(true);
                            break;
                        default:
                            break;
                    }
                };
        }
    }
}
