/*
 * Statistics key names, each a dotted lowercase string whose first segments name the feature area,
 * such as security.blur. or powerpresence. Nested static classes group keys per feature, and two
 * nested enums sit alongside them. Because the fields are const, callers get the string baked in
 * at compile time, so a changed value only reaches assemblies rebuilt against it.
 */
namespace Tobii.EyeX.Interaction.Core.Statistics
{
    public static class EyeXInteractionStatisticsKeys
    {
        // App launch
        public const string AppStartup = "app.startup";
        public const string AppCrashed = "app.crashed";

        // Button warp key statistics
        public const string ButtonwarpWarped = "buttonwarp.warped";
        public const string ButtonwarpClicked = "buttonwarp.clicked";

        // Mouse teleporting key statistics
        public const string MouseTeleportPerformed = "mouse.teleport.performed";

        // Touch click key statistics
        public const string TouchClickTriggered = "touchclick.triggered";
        public const string TouchClickActivationSuccessfulWarp = "touchclick.activation.successful.warp";

        // Touch gestures
        public const string TouchZoomAtGaze = "touch.zoomatgaze";
        public const string TouchScrollAtGaze = "touch.scrollatgaze";

        // Lock windows
        public const string LockWindowsActivated = "security.lockwindows.activated";
        public const string LockWindowsDeactivated = "security.lockwindows.deactivated";

        // Blur screen service keys
        public const string BlurScreenActivated = "security.blur.activated";
        public const string BlurScreenUnactivated = "security.blur.unactivated";
        public const string BlurScreenSessionDisabled = "security.blur.disabled";
        public const string BlurScreenAborted = "security.blur.aborted";

        /// <summary>
        /// Nested enum rather than a key: its members carry no string value here, and DisplayFlag
        /// is its zero default.
        /// </summary>
        public enum BlurFailureReason
        {
            DisplayFlag,
            BlurOngoing
        }

        /// <summary>
        /// Extends the security.blur. family with a deeper stop.notification path.
        /// </summary>
        public const string UnblurNotificationShown = "security.blur.stop.notification.shown";

        public const string BlurSnoozed = "security.blur.snoozed";

        /// <summary>
        /// This string starts with the snoozed key above, so a filter matching the prefix
        /// security.blur.snoozed matches both.
        /// </summary>
        public const string BlurSnoozeProlonged = "security.blur.snoozed.prolonged";

        // Blur screen visuals keys
        public const string BlurScreenVisualsActivated = "security.blur.visuals.shown";
        /// <summary>
        /// The visuals keys end in shown and hidden, unlike the activated and unactivated pair used
        /// by the session keys above.
        /// </summary>
        public const string BlurScreenVisualsDeactivated = "security.blur.visuals.hidden";

        // Orientation key statistics
        public const string ScreenOrientationSupported = "screen.orientation.supported";
        public const string ScreenOrientationUnsupported = "screen.orientation.unsupported";

        /// <summary>
        /// Stands alone: its prefix windowslooktomove matches no group here.
        /// </summary>
        public const string WindowsLookToMove = "windowslooktomove.move";

        /// <summary>
        /// Second nested enum; Default is its zero value, then Presence and FaceId.
        /// </summary>
        public enum LockOrigin
        {
            Default,
            Presence,
            FaceId
        }

        // Foveated privacy
        public static class FoveatedPrivacy
        {
            /// <summary>
            /// Reached as EyeXInteractionStatisticsKeys.FoveatedPrivacy.Enabled; the nested class
            /// only scopes the name in code, while the string carries its own foveatedprivacy
            /// prefix.
            /// </summary>
            public const string Enabled = "foveatedprivacy.enabled";
            public const string Disabled = "foveatedprivacy.disabled";
        }

        // Ambient Light Level
        public static class AmbientLightLevel
        {
            public const string TooLowDetected = "ambientlightlevel.toolow.detected";
        }

        // Peeker - appearance
        public static class Peeker
        {
            // Blur visuals
            public const string PeekerBlurScreenActivated = "peeker.blur.activated";
            /// <summary>
            /// Peeker blur keys repeat the top-level blur suffixes activated, unactivated, disabled
            /// and aborted under peeker.blur. instead of security.blur., so counts for the two stay
            /// separate.
            /// </summary>
            public const string PeekerBlurScreenUnactivated = "peeker.blur.unactivated";
            public const string PeekerBlurScreenSessionDisabled = "peeker.blur.disabled";
            public const string PeekerBlurScreenAborted = "peeker.blur.aborted";

            // Presence Map visuals
            public const string PresenceMapShown = "peeker.presencemap.shown";

            // Notification
            public const string PeekerNotificationShown = "peeker.notification.shown";
            public const string PeekerNotificationRemoved = "peeker.notification.removed";
        }

        // Power And Presence
        public static class PowerPresence
        {
            // Dim screen
            public const string DimScreenActivated = "powerpresence.dimscreen.activated";
            /// <summary>
            /// Dim screen keys use the same activated, unactivated and disabled triple as the blur
            /// keys.
            /// </summary>
            public const string DimScreenUnactivated = "powerpresence.dimscreen.unactivated";
            public const string DimScreenSessionDisabled = "powerpresence.dimscreen.disabled";

            // Turn on monitor screen
            public const string TurnOnMonitorActivated = "powerpresence.turnonmonitor.activated";

            // Lights
            public const string LightsEnabled = "powerpresence.lights.enabled";

            // Stay Awake
            public const string StayAwakeActivated = "powerpresence.stayawake.activated";
        }

        /// <summary>
        /// Keys for Windows shell surfaces, all under windowscore.: alt-tab, snap assist, action
        /// center, taskbar and title bar.
        /// </summary>
        public static class WindowsCore
        {
            public const string AltTabSelected = "windowscore.alttab.selected";
            public const string SnapAssistSelected = "windowscore.snapassist.selected";

            // Action center
            public const string ActionCenterDismissed = "windowscore.actioncenter.dismissed";
            public const string ActionCenterNotificationDismissed = "windowscore.actioncenter.notification.dismissed";
            public const string ActionCenterFocusKeypressed = "windowscore.actioncenter.focus.keypressed";

            // Taskbar
            public const string TaskbarActivate = "windowscore.taskbar.activate";

            // Title bar buttons statistics
            public const string TitleBarActivate = "windowscore.titlebar.activate";
        }

        // Battery saver
        public const string BatterySaverActivated = "batterysaver.activated";
        public const string BatterySaverDeactivated = "batterysaver.deactivated";
        /// <summary>
        /// BatterySaverStateHandler records the literal strings batterysaver.disabled and
        /// batterysaver.notificationdisabled rather than these constants, so editing either value
        /// here does not change what it records.
        /// </summary>
        public const string BatterySaverDisabled = "batterysaver.disabled";
        public const string BatterySaverNotificationDisabled = "batterysaver.notificationdisabled";
    }
}
