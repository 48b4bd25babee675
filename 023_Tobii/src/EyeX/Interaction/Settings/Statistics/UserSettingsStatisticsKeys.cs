/*
 * Collects string keys for user settings statistics. Every value starts with "settings." and
 * continues as a lowercase, dot-separated path of area and item, usually ending in a suffix such
 * as enabled, shortcut, changed or ms. As const fields, the values are copied into each
 * referencing assembly at compile time, so changing one needs a rebuild of every assembly that
 * reads it.
 */
namespace Tobii.EyeX.Interaction.Settings.Statistics
{
    public static class UserSettingsStatisticsKeys
    {
        /// <summary>
        /// Feature switch keys begin here, and each of them ends in .enabled.
        /// </summary>
        public const string SettingsExposeEnabled = "settings.expose.enabled";

        public const string SettingsTouchWarp = "settings.touch.warp.enabled";

        public const string SettingsMouseClone = "settings.mouse.clone.enabled";

        public const string SettingsGazeMouse = "settings.gaze.mouse.enabled";

        /// <summary>
        /// The motion warp key stops at mouse.warp, while the button warp key below adds a button
        /// segment, so the two differ by that one segment.
        /// </summary>
        public const string SettingsMouseWarpMotionEnabled = "settings.mouse.warp.enabled";

        public const string SettingsMouseWarpButtonEnabled = "settings.mouse.warp.button.enabled";

        /// <summary>
        /// This key has only two segments and no trailing suffix, unlike the switch keys above.
        /// </summary>
        public const string SettingsResettodefault = "settings.resettodefault";

        /// <summary>
        /// The .ms suffix matches the Ms at the end of the constant name.
        /// </summary>
        public const string SettingsPanelLoadingTimeMs = "settings.panel.loadingtime.ms";

        public const string SettingsInputRedirectionEnabled = "settings.inputredirection.enabled";

        public const string SettingsInputRedirectionScrollWheelRedirectEnabled = "settings.inputredirection.scrollwheelredirectenabled";

        /// <summary>
        /// Turning interaction on and off each has its own key, and a third key covers enabling
        /// through getting started.
        /// </summary>
        public const string SettingsInteractionEnabled = "settings.interaction.enabled";

        public const string SettingsInteractionEnabledByGettingStarted = "settings.interaction.enabledbygettingstarted";

        public const string SettingsInteractionDisabled = "settings.interaction.disabled";

        /// <summary>
        /// Keybinding keys end in .changed, with one key for each binding.
        /// </summary>
        public const string SettingsKeybindingEyeXButtonChanged = "settings.keybinding.eyexbutton.changed";

        public const string SettingsKeybindingPanChanged = "settings.keybinding.pan.changed";

        public const string SettingsKeybindingClickChanged = "settings.keybinding.click.changed";

        public const string SettingsKeybindingModeChanged = "settings.keybinding.mode.changed";

        public const string SettingsPresenceKeepAwakeEnabled = "settings.presence.keepawake.enabled";

        public const string SettingsPresenceDimScreenEnabled = "settings.presence.dimscreen.enabled";

        /// <summary>
        /// The dim screen keys pair an on switch with two timing keys whose suffixes, fadeintimems
        /// and delayms, follow the constant names.
        /// </summary>
        public const string SettingsPresenceDimScreenFadeInTimeMs = "settings.presence.dimscreen.fadeintimems";

        public const string SettingsPresenceDimScreenDelayMs = "settings.presence.dimscreen.delayms";

        public const string SettingsPresenceDisplayOffEnabled = "settings.presence.displayoff.enabled";

        public const string SettingsPresenceWakeOnGazeEnabled = "settings.presence.wakeongaze.delayms";

        public const string SettingsFocusKeyboardLightEnabled = "settings.focus.keyboardlight.enabled";

        public const string SettingsFocusPopupDismissEnabled = "settings.focus.popupdismiss.enabled";

        /// <summary>
        /// Keyboard control keys each end in .shortcut, with one key per action.
        /// </summary>
        public const string SettingsKeyboardControlActivationShortcut = "settings.keyboardcontrol.activation.shortcut";

        public const string SettingsKeyboardControlPanShortcut = "settings.keyboardcontrol.pan.shortcut";

        public const string SettingsKeyboardControlAppSwitcherShortcut = "settings.keyboardcontrol.appswitcher.shortcut";

        public const string SettingsKeyboardControlGuestCalibrationShortcut = "settings.keyboardcontrol.guestcalibration.shortcut";

        /// <summary>
        /// The mouse control keys nest under mousecontrol.cursoracceleration, then motionwarp,
        /// buttonwarp or mouseclone, then a property name of the matching settings class in
        /// lowercase; for example, SizeOfWarpInactiveZoneInMm becomes sizeofwarpinactivezoneinmm.
        /// </summary>
        public const string SettingsMouseControlCursorAccelerationMotionWarpSizeOfWarpInactiveZoneInMm = "settings.mousecontrol.cursoracceleration.motionwarp.sizeofwarpinactivezoneinmm";

        public const string SettingsMouseControlCursorAccelerationMotionWarpWarpRequireMatchingDirectionalMouseMove = "settings.mousecontrol.cursoracceleration.motionwarp.warprequirematchingdirectionalmousemove";

        public const string SettingsMouseControlCursorAccelerationButtonWarpShortcut = "settings.mousecontrol.cursoracceleration.buttonwarp.shortcut";

        public const string SettingsMouseControlCursorAccelerationButtonWarpShouldPerformMouseClickOnRelease = "settings.mousecontrol.cursoracceleration.buttonwarp.shouldperformmouseclickonrelease";

        public const string SettingsMouseControlCursorAccelerationMouseCloneShortcut = "settings.mousecontrol.cursoracceleration.mouseclone.shortcut";

        /// <summary>
        /// Every touchpad control key ends in .enabled, including the scroll-at-gaze key, whose
        /// constant name leaves out Enabled.
        /// </summary>
        public const string SettingsTouchpadControlTouchClickEnabled = "settings.touchpadcontrol.touchclick.enabled";

        public const string SettingsTouchpadControlTwoFingerTapScrollEnabled = "settings.touchpadcontrol.twofingertapscroll.enabled";

        public const string SettingsTouchpadControlScrollAtGaze = "settings.touchpadcontrol.scrollatgaze.enabled";

        public const string SettingsTouchpadControlMoveWindowEnabled = "settings.touchpadcontrol.movewindow.enabled";

        public const string SettingsTouchpadControlAppSwitcherEnabled = "settings.touchpadcontrol.appswitcher.enabled";

        /// <summary>
        /// All the Windows control keys share the windowscontrol segment, including the two whose
        /// constant names start with SettingsWindows and leave out Control.
        /// </summary>
        public const string SettingsWindowsControlApplicationSwitcherEnabled = "settings.windowscontrol.applicationswitcher.enabled";

        public const string SettingsWindowsControlMenusEnabled = "settings.windowscontrol.menus.enabled";

        public const string SettingsWindowsControlSnapAssistEnabled = "settings.windowscontrol.snapassist.enabled";

        public const string SettingsWindowsControlActionCenterDismissEnabled = "settings.windowscontrol.actioncenterdismiss.enabled";

        public const string SettingsWindowsJustTypeEnabled = "settings.windowscontrol.justtype.enabled";

        public const string SettingsWindowsNotificationDismissEnabled = "settings.windowscontrol.notificationdismiss.enabled";

        public const string SettingsAboutControlBetaFeaturesEnabled = "settings.aboutcontrol.betafeatures.enabled";

        /// <summary>
        /// The feedback key nests under betafeatures and ends in .clicked rather than .enabled.
        /// </summary>
        public const string SettingsAboutControlBetaFeedbackClicked = "settings.aboutcontrol.betafeatures.feedback.clicked";

        /// <summary>
        /// The keyboard light keys pair an .enabled key and a .strategy key for the keyboard and
        /// again for the logo.
        /// </summary>
        public const string SettingsKeyboardLightControlKeyboardEnabled = "settings.keyboardlightcontrol.keyboard.enabled";

        public const string SettingsKeyboardLightControlKeyboardStrategy = "settings.keyboardlightcontrol.keyboard.strategy";

        public const string SettingsKeyboardLightControlLogoEnabled = "settings.keyboardlightcontrol.logo.enabled";

        public const string SettingsKeyboardLightControlLogoStrategy = "settings.keyboardlightcontrol.logo.strategy";

        public const string SettingsSecurityLockWindowsEnabled = "settings.security.lockwindows.enabled";

        /// <summary>
        /// The .delays suffix matches DelayS in the constant name, next to the lock windows switch
        /// key above.
        /// </summary>
        public const string SettingsSecurityLockWindowsDelayS = "settings.security.lockwindows.delays";
    }
}
