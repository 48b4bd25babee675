/*
 * Holds the statistics event keys as strings, grouped by feature area: top-level fields for older
 * areas and nested static classes for newer ones. Each value is a lowercase, dot-separated path.
 * Its first segment names the area and later segments narrow the event. StatisticRecorder.Record
 * passes its key string unchanged to IStatistics.Record, so the value, not the member name, is
 * what gets recorded. The type holds no logic.
 */
namespace Tobii.EyeX.Interaction.Core.Statistics
{
    /// <summary>
    /// Const values are copied into each calling assembly at compile time, so changing a value
    /// needs those assemblies rebuilt. Nested groups are read as
    /// EyeWinStatisticsKeys.PowerPresence.X and so on.
    /// </summary>
    public static class EyeWinStatisticsKeys
    {
        // Legacy Gaze mouse events

        public const string MouseTeleportExplicit = "mouse.teleport.explicit";

        // Application

        public const string AppStartup = "app.startup";

        public const string AppVersion = "app.version";

        /// <summary>
        /// Only the final segment separates this from "app.startup", so a prefix filter on
        /// "app.startup" returns both records.
        /// </summary>
        public const string AppStartupDone = "app.startup.done";

        public const string AppShutdown = "app.shutdown";

        /// <summary>
        /// Pairs with "app.shutdown" the same way the startup keys pair.
        /// </summary>
        public const string AppShutdownDone = "app.shutdown.done";

        public const string AppCrashed = "app.crashed";

        // Expose

        public const string ExposeLaunchSuccessful = "expose.launch.successful";

        /// <summary>
        /// A filter on "expose.launch." matches attempted, successful and none-selected records
        /// together.
        /// </summary>
        public const string ExposeLaunchAttempted = "expose.launch.attempted";
        public const string ExposeLaunchFailedNoneSelected = "expose.launch.failednoneselected";

        public const string ExposeStarted = "expose.started";

        public const string ExposeCanceled = "expose.cancelled";

        public const string ExposeClosedResolutionChange = "expose.closed.resolutionchange";

        public const string ExposeDesktopActivate = "expose.desktop.activate";

        public const string ExposeStartActivate = "expose.desktop.activate";

        /// <summary>
        /// Its value uses the "mouse." prefix, like MouseTeleportExplicit, although it sits among
        /// the expose keys.
        /// </summary>
        public const string MouseTeleportRequest = "mouse.teleport.request";

        // Small item clicks

        public const string SmallItemClickAnalogClick = "smallitemclick.analogclick";

        /// <summary>
        /// All small item click values start with "smallitemclick.".
        /// </summary>
        public const string SmallItemClickZoomed = "smallitemclick.zoomed";

        public const string SmallItemClickActivatedInteractor = "smallitemclick.activatedinteractor";

        public const string SmallItemClickActivatedInteractorWithMouse = "smallitemclick.activatedinteractorwithmouse";

        /// <summary>
        /// The value words differ from the member name, so search by value. The two cancel keys
        /// share the "smallitemclick.cancel." prefix.
        /// </summary>
        public const string SmallItemClickCanceledByKeyboard = "smallitemclick.cancel.duetokeyboardinput";

        public const string SmallItemClickCanceledByGazeLeave = "smallitemclick.cancel.duetogazeleft";

        // Touch teleport

        public const string TouchpadRawError = "touchpad.raw.error";

        /// <summary>
        /// The three failure reasons share "touchteleport.failed.", apart from the single success
        /// key.
        /// </summary>
        public const string TouchteleportFailedNocandidate = "touchteleport.failed.nocandidate";

        public const string TouchteleportFailedDenied = "touchteleport.failed.denied";

        public const string TouchteleportFailedButtonHeld = "touchteleport.failed.buttonheld";

        public const string TouchteleportTeleported = "touchteleport.teleported";

        /// <summary>
        /// "touchpad.raw" is itself a prefix of "touchpad.raw.error", and the TouchPadTypes values
        /// also start with "touchpad.". A "touchpad." filter therefore matches all of them.
        /// </summary>
        public const string TouchpadRaw = "touchpad.raw";        

        /// <summary>
        /// These clone keys sit under the touch teleport heading but use the "mouse.clone." prefix.
        /// </summary>
        public const string MouseCloneStart = "mouse.clone.start";

        public const string MouseCloneWarped = "mouse.clone.warped";

        public const string MouseCloneReturned = "mouse.clone.returned";

        // Button warp

        public const string ButtonwarpWarped = "buttonwarp.warped";

        public const string ButtonwarpClicked = "buttonwarp.clicked";

        /// <summary>
        /// The mouse gaze keys sit under the button warp heading but use "mouse.gaze.", not
        /// "buttonwarp.".
        /// </summary>
        public const string MouseGazeEngaged = "mouse.gaze.engaged";

        public const string MouseGazeDisengaged = "mouse.gaze.disengaged";

        public const string MouseGazeCanceled = "mouse.gaze.canceled";

        public const string MouseGazeDoubleclicked = "mouse.gaze.doubleclicked";

        // Hitpoint handling

        public const string SettingsSystemBallisticDefault = "settings.system.ballistic.default";

        /// <summary>
        /// Shares the "settings.system." prefix of the system settings keys further down.
        /// </summary>
        public const string MouseSpeedAdjusted = "mouse.speed.adjusted";

        public const string MouseTeleportPerformed = "mouse.teleport.performed";

        public const string MouseConceal = "mouse.conceal";

        // Gamepad

        public const string GamepadDeviceUsed = "gamepad.device.used";

        // Accelerator

        public const string AcceleratorProcessInfo = "accelerator.process.info";

        // Activatables

        public const string ActivatableActivate = "activatable.activate";

        /// <summary>
        /// Focus changes and activations both fall under "activatable.".
        /// </summary>
        public const string ActivatableFocusChanged = "activatable.focus.changed";
        
        // Scrollables 

        public const string ScrollablePanStart = "scrollable.pan.start";

        /// <summary>
        /// Pan has start and stop keys; jump and flick each have a perform key and a stop-previous
        /// key.
        /// </summary>
        public const string ScrollablePanStop = "scrollable.pan.stop";

        public const string ScrollableJumpPerform = "scrollable.jump.perform";

        public const string ScrollableJumpStopPrevious = "scrollable.jump.stop.previous";

        public const string ScrollableFlickPerform = "scrollable.flick.perform";

        public const string ScrollableFlickStopPrevious = "scrollable.flick.stop.previous";

        // Zoomables

        public const string ZoomableZoomedIn = "zoomable.zoomedin";

        public const string ZoomableZoomedOut = "zoomable.zoomedout";
        
        // Screen Capture

        public const string AcceleratorCache = "accelerator.cache";

        /// <summary>
        /// Extends "accelerator.cache" by one segment. The "accelerator." prefix also covers
        /// process info, performance and latency keys.
        /// </summary>
        public const string AcceleratorCacheCanceled = "accelerator.cache.canceled";

        public const string AcceleratorPerformance = "accelerator.performance";

        public const string AcceleratorProcessPerformance = "accelerator.process.performance";

        // Latency

        public const string AcceleratorQueryProcessingLatency = "accelerator.latency.query";

        /// <summary>
        /// Both latency keys share "accelerator.latency.".
        /// </summary>
        public const string AcceleratorInjectionLatency = "accelerator.latency.injection";        

        // Touchclicks

        public const string TouchClickDelayedTriggerTime = "touchclick.delayedtriggertime";

        public const string TouchClickTriggered = "touchclick.triggered";

        public const string TouchClickTriggeredFoundInteractor = "touchclick.triggered.foundinteractor";

        /// <summary>
        /// All touch click values start with "touchclick.".
        /// </summary>
        public const string TouchClickActivationOffsetFromStart = "touchclick.activation.offsetfromstart";

        public const string TouchClickActivationSuccessfulPrimary = "touchclick.activation.successful.primary";

        public const string TouchClickActivationSuccessfulSecondary = "touchclick.activation.successful.secondary";

        public const string TouchClickActivationSuccessfulWarp = "touchclick.activation.successful.warp";

        /// <summary>
        /// Six cancel reasons share "touchclick.canceled.", separate from the three
        /// "touchclick.activation.successful." outcomes.
        /// </summary>
        public const string TouchClickCanceledGazedOutside = "touchclick.canceled.gazedoutside";

        public const string TouchClickCanceledAdjustedOutsideDeadzone = "touchclick.canceled.adjustedoutsidedeadzone";

        public const string TouchClickCanceledFingerOutsideTouchpad = "touchclick.canceled.fingeroutsidetouchpad";

        public const string TouchClickCanceledFalsePositive = "touchclick.canceled.falsepositive";

        public const string TouchClickCanceledInvalidTouchpadStateTransition = "touchclick.canceled.invalidtouchpadstatetransition";

        public const string TouchClickCanceledShakeMovement = "touchclick.canceled.shakemovement";

        /// <summary>
        /// Open time is split by outcome: successful completion or cancel.
        /// </summary>
        public const string TouchClickOpentimeSuccessfulCompletion = "touchclick.opentime.successfulcompletion";

        public const string TouchClickOpentimeCanceled = "touchclick.opentime.canceled";

        public const string TouchClickGazeOffset = "touchclick.gazeoffset";

        // Touch

        public const string TouchZoomAtGaze = "touch.zoomatgaze";

        /// <summary>
        /// With the dot, the "touch." prefix does not match "touchclick." or "touchpad." values. A
        /// "touch." filter returns only these two keys.
        /// </summary>
        public const string TouchScrollAtGaze = "touch.scrollatgaze";        

        // Metadata

        public const string MetaBlackboxDump = "meta.blackbox.dump";
        
        // System settings

        public const string SettingsSystemScreenPrimary = "settings.system.screen.primary";

        public const string SettingsSystemScreenInfo = "settings.system.screen.info";

        /// <summary>
        /// Tracked-screen info has its own segment, so it does not collide with
        /// "settings.system.screen.info".
        /// </summary>
        public const string SettingsSystemTrackedScreenInfo = "settings.system.trackedscreen.info";
        
        // Gaze data

        public const string GazestreamDatainvalid = "gazestream.datainvalid";
        
        // Lock Windows

        public const string LockWindowsActivated = "security.lockwindows.activated";

        /// <summary>
        /// Its "settings." prefix also begins the "settings.system." keys, so a "settings." filter
        /// matches those too.
        /// </summary>
        public static class Settings
        {
            public static string Changed = "settings.changed";
        }

        /// <summary>
        /// The interaction keys split into started, aborted and completed under
        /// "hubstarter.interaction.".
        /// </summary>
        public static class HubStarter
        {
            public const string VisualCueDisplayed = "hubstarter.visualcuedisplayed";

            public const string InteractionStarted = "hubstarter.interaction.started";

            public const string InteractionAborted = "hubstarter.interaction.aborted";

            public const string InteractionCompleted = "hubstarter.interaction.completed";
        }

        /// <summary>
        /// Dim screen has both an activated and an unactivated key; the other power presence
        /// actions record only activation or enabling.
        /// </summary>
        public static class PowerPresence
        {
            public const string DimScreenActivated = "powerpresence.dimscreen.activated";

            public const string DimScreenUnactivated = "powerpresence.dimscreen.unactivated";

            public const string TurnOffMonitorActivated = "powerpresence.turnoffmonitor.activated";

            public const string GoToSleepActivated = "powerpresence.gotosleep.activated";

            public const string LightsEnabled = "powerpresence.lights.enabled";

            public const string LightsOffActivated = "powerpresence.lightsoff.activated";

            public const string KeyboardLightActivated = "powerpresence.keyboardlight.activated";

            public const string KeyboardLightZonesActivated = "powerpresence.keyboardlightzones.activated";
        }

        /// <summary>
        /// Each detected touchpad kind gets its own "touchpad.&lt;kind&gt;.detected" key.
        /// </summary>
        public static class TouchPadTypes
        {
            public const string TouchPadPtpDetected = "touchpad.ptp.detected";

            public const string TouchPadSynapticsDetected = "touchpad.synaptics.detected";
        }

        /// <summary>
        /// Success keys are split by gesture, touch click or tap-and-hold, beside the started and
        /// failed keys.
        /// </summary>
        public static class TouchpadDocking
        {
            public const string SuccessTouchClick = "touchpaddocking.success.touchclick";

            public const string SuccessTapAndHold = "touchpaddocking.success.tapandhold";

            public const string Started = "touchpaddocking.started";

            public const string Failed = "touchpaddocking.failed";
        }

        /// <summary>
        /// Most values end in "selected", "activate" or "dismissed" after a Windows shell area
        /// segment.
        /// </summary>
        public static class WindowsCore
        {
            public const string AltTabSelected = "windowscore.alttab.selected";

            public const string SnapAssistSelected = "windowscore.snapassist.selected";

            public const string WinTabSelected = "windowscore.wintab.selected";

            public const string ActionCenterDismissed = "windowscore.actioncenter.dismissed";

            public const string ActionCenterNotificationDismissed = "windowscore.actioncenter.notification.dismissed";

            public const string ActionCenterFocusKeypressed = "windowscore.actioncenter.focus.keypressed";

            public const string WinTabDirectActivation = "windowscore.wintab.directactivation";

            public const string TaskbarActivate = "windowscore.taskbar.activate";

            public const string StartMenuActivate = "windowscore.startmenu.activate";

            public const string TitleBarActivate = "windowscore.titlebar.activate";

            public const string CortanaActivate = "windowscore.cortana.activate";
        }
    }
}
