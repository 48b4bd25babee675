/*
 * Switches the global logging level between DEBUG and INFO according to a ForceDebugMode string
 * value in the console user's registry hive. Start subscribes to session switches and checks once
 * immediately. Each later logon or unlock re-resolves the user's SID from the active console
 * session and reads the value again. Dispose removes the subscription, after which the level is no
 * longer re-evaluated.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Processes;

namespace Tobii.Service
{
    /// <summary>
    /// Helps the logging service to switch to log debug level, if a registry key is set
    /// </summary>
    internal sealed class ForcedDebugLoggingHelper : IDisposable
    {
        /// <summary>
        /// Relative to the user's hive under HKEY_USERS; it is combined with the SID in
        /// CheckRegistryKeyAndSetLogLevel.
        /// </summary>
        private const string TobiiDebugKey = @"SOFTWARE\Tobii_debug";
        private const string ForceDebugModeValue = "ForceDebugMode";
        private readonly ISystemEvents _systemEvents;
        private readonly Kernel32Facade _kernel32;

        public ForcedDebugLoggingHelper(ISystemEvents systemEvents, Kernel32Facade kernel32)
        {
            _systemEvents = systemEvents;
            _kernel32 = kernel32;
        }

        /// <summary>
        /// The handler is subscribed before the first check so a later logon or unlock still
        /// re-reads the flag even if no user is logged on yet.
        /// </summary>
        public void Start()
        {
            _systemEvents.SessionSwitch += OnSystemEventsSessionSwitched;
            var userSid = GetUserSidForSession();
            if (userSid == null)
            {
                return;
            }
            CheckRegistryKeyAndSetLogLevel(userSid);
        }

        private void OnSystemEventsSessionSwitched(object sender, SessionSwitchEventArgs args)
        {
            this.LogInfo($"Received session switched event {args.Reason}");
            // Lock events are ignored; the level is re-evaluated only when a session is logged on
            // or unlocked.
            if (args.Reason != SessionSwitchReason.SessionUnlock &&
                args.Reason != SessionSwitchReason.SessionLogon)
            {
                // Only update logging level when current user is changed/switched/unlocked
                return;
            }
            var userSid = GetUserSidForSession();
            if (userSid == null)
            {
                return;
            }
            CheckRegistryKeyAndSetLogLevel(userSid);
        }

        private string GetUserSidForSession()
        {
            // The SID comes from the active console session, not from the session that raised the
            // switch event.
            var sessionId = _kernel32.WTSGetActiveConsoleSessionId();
            var id = new SessionId
            {
                Id = sessionId
            };
            // A failure is logged and returns null, which callers treat as nothing to check, so
            // the current level stays unchanged.
            if (!ProcessUserHelper.GetUserSid(out var userSid, id.Id, m => this.LogInfo(m)))
            {
                this.LogDebug("Failed to get user sid");
                return null;
            }

            return userSid;
        }

        private void CheckRegistryKeyAndSetLogLevel(string userSid)
        {
            string keyValueAsString = null;
            try
            {
                // Opened read-only; a missing key yields null and falls through to the INFO
                // branch.
                using (var logKey = Registry.Users.OpenSubKey($@"{userSid}\{TobiiDebugKey}", false))
                {
                    if (logKey != null && logKey.GetValueNames().Contains(ForceDebugModeValue))
                    {
                        // The cast throws for non-string values such as a DWORD; the catch below
                        // swallows that, so such a value also results in INFO.
                        keyValueAsString = (string)logKey.GetValue(ForceDebugModeValue);
                    }
                }
            }
            catch (Exception)
            {
                // No key
            }

            bool logDebugMode;
            // An absent or blank value counts as false and forces INFO.
            if (string.IsNullOrWhiteSpace(keyValueAsString))
            {
                logDebugMode = false;
            }
            else if (!bool.TryParse(keyValueAsString, out logDebugMode))
            {
                // bool.TryParse accepts only true or false in any letter case, so a value like "1"
                // is rejected here and the current level is kept.
                this.LogInfo($"Failed to parse log level key '{keyValueAsString}'");
                return;
            }

            if (logDebugMode)
            {
                LoggingService.SetLoggingLevelDebug();
                this.LogInfo("Logging level force changed to DEBUG");
                this.LogDebug("Logging level force changed to DEBUG");
            }
            else
            {
                LoggingService.SetLoggingLevelInfo();
                this.LogInfo("Logging level force changed to INFO");
                this.LogDebug("Logging level force changed to INFO");
            }
        }

        public void Dispose()
        {
            _systemEvents.SessionSwitch -= OnSystemEventsSessionSwitched;
        }
    }
}
