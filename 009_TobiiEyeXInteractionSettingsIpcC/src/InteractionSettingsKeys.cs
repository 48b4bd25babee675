namespace Tobii.EyeX.Interaction.Settings.IpcContract
{
    /// <summary>
    /// Keys are dotted paths where a feature key is the prefix of its settings, for example
    /// "power.dimscreen" and "power.dimscreen.enabled". Both sides match them as exact strings, so
    /// renaming one breaks stored and remote lookups.
    /// </summary>
    public static class InteractionSettingsKeys
    {
        // ============== InteractionIntegration module => po module ==============
        // SingleMonitorMouseWarp feature (low-level)
        public const string Feature_SingleMonitorMouseWarp = "pointer.singlemonitormousewarp";
        /// <summary>
        /// The trailing comment gives the value type the receiver casts to. Sending another type
        /// for this key is not caught here.
        /// </summary>
        public const string UserSetting_SingleMonitorMouseWarp_Enabled = "pointer.singlemonitormousewarp.enabled"; // bool
        public const string UserSetting_SingleMonitorMouseWarp_Trigger = "pointer.singlemonitormousewarp.trigger"; // SingleMonitorMouseWarpTrigger
        public const string UserSetting_SingleMonitorMouseWarp_Shortcut = "pointer.singlemonitormousewarp.shortcut"; // AdvancedKey (key combo)
        /// <summary>
        /// Typed as a key combo, the same as Shortcut, even though the name suggests a click
        /// option.
        /// </summary>
        public const string UserSetting_SingleMonitorMouseWarp_PerformClick = "pointer.singlemonitormousewarp.performclick"; // AdvancedKey (key combo)
        public const string Feature_MultiMonitorMouseWarp = "pointer.multimonitormousewarp";
        public const string UserSetting_MultiMonitorMouseWarp_Enabled = "pointer.multimonitormousewarp.enabled"; // bool
        public const string UserSetting_MultiMonitorMouseWarp_Trigger = "pointer.multimonitormousewarp.trigger"; // MultiMonitorMouseWarpTrigger
        public const string UserSetting_MultiMonitorMouseWarp_Shortcut = "pointer.multimonitormousewarp.shortcut"; // AdvancedKey (key combo)
        /// <summary>
        /// Trigger and Target use separate enum types for the multi-monitor feature. Their values
        /// are not interchangeable with the single-monitor ones.
        /// </summary>
        public const string UserSetting_MultiMonitorMouseWarp_Target = "pointer.multimonitormousewarp.target"; // MultiMonitorMouseWarpTarget

        // ============== InteractionIntegration module => power module ==============
        // DimScreen feature (low-level)
        public const string Feature_DimScreen = "power.dimscreen";
        public const string UserSetting_DimScreen_Enabled = "power.dimscreen.enabled"; // bool
        /// <summary>
        /// Units differ within one feature: Timeout is in seconds, while PresenceTimeout is in
        /// milliseconds, so 5 seconds is 5 here but 5000 there.
        /// </summary>
        public const string UserSetting_DimScreen_Timeout = "power.dimscreen.timeout"; // uint - in seconds
        /// <summary>
        /// Keep this value in milliseconds, for example 2000 for two seconds.
        /// </summary>
        public const string UserSetting_DimScreen_PresenceTimeout = "power.dimscreen.presencetimeout"; // uint - in milliseconds
        // StayAwake feature (low-level)
        public const string Feature_StayAwake = "power.stayawake";
        /// <summary>
        /// StayAwake has only an enabled switch and no timeout keys.
        /// </summary>
        public const string UserSetting_StayAwake_Enabled = "power.stayawake.enabled"; // bool
        // WakeOnApproach feature (low-level)
        public const string Feature_WakeOnApproach = "power.wakeapproach";
        /// <summary>
        /// The setting key uses "wakeonapproach" while Feature_WakeOnApproach is
        /// "power.wakeapproach", so the setting is not textually under its feature path.
        /// </summary>
        public const string UserSetting_WakeOnApproach_Enabled = "power.wakeonapproach.enabled"; // bool

        // ============== InteractionIntegration module => windowscore module ==============
        // Windows Core feature (high-level, includes basically everything in the master switch)
        public const string Module_WindowsCore = "windowscore";
        // AppSwitcher feature (high-level - alt-tab, snap assist, and app assist)
        public const string Feature_AppSwitcher = "windowscore.appswitcher";
        /// <summary>
        /// Under the comment above, AppSwitcher is a high-level switch over alt-tab, snap assist
        /// and app assist.
        /// </summary>
        public const string UserSetting_AppSwitcher_Enabled = "windowscore.appswitcher.enabled"; // bool
        // AltTabTaskSwitcher feature (low-level)
        public const string Feature_AltTabTaskSwitcher = "windowscore.appswitcher.alttab";
        /// <summary>
        /// This key is nested under the appswitcher path, while SnapAssist is not.
        /// </summary>
        public const string UserSetting_AltTabTaskSwitcher_Enabled = "windowscore.appswitcher.alttab.enabled"; // bool
        // SnapAssist feature (low-level)
        public const string Feature_SnapAssist = "windowscore.snapassist";
        /// <summary>
        /// The SnapAssist key sits directly under windowscore, not under appswitcher, even though
        /// the comments group it with AppSwitcher.
        /// </summary>
        public const string UserSetting_SnapAssist_Enabled = "windowscore.snapassist.enabled"; // bool
        // NotificationDismiss feature (low-level)
        public const string Feature_NotificationDismiss = "windowscore.notificationdismiss";
        /// <summary>
        /// The setting path includes "actioncenter", which the feature path
        /// "windowscore.notificationdismiss" does not, so prefix matching between them fails.
        /// </summary>
        public const string UserSetting_NotificationDismiss_Enabled = "windowscore.actioncenter.notificationdismiss.enabled"; // bool


        // ============== InteractionIntegration module => securityandprivacy module ==============
        // AutoLock feature (auto-lock device when users looks away or walks away)
        public const string Feature_AutoLock = "securityandprivacy.autolock";
        /// <summary>
        /// Both AutoLock keys share the "securityandprivacy.autolock" prefix.
        /// </summary>
        public const string UserSetting_AutoLock_Enabled = "securityandprivacy.autolock.enabled"; // bool
        /// <summary>
        /// The value is an int with no unit given in the code. The comment marks it as bounded.
        /// </summary>
        public const string UserSetting_AutoLock_Timeout = "securityandprivacy.autolock.timeout"; // int - bound
        // BlurScreen feature (blur the screen when the user looks away)
        public const string Feature_BlurScreen = "securityandprivacy.blurscreen";
        /// <summary>
        /// BlurScreen's enabled key is also the path prefix of the FaceId keys below.
        /// </summary>
        public const string UserSetting_BlurScreen_Enabled = "securityandprivacy.blurscreen.enabled"; // bool
        // Peeker feature (taking a peek at any external screens)
        public const string Feature_Peeker = "securityandprivacy.peeker";
        public const string UserSetting_Peeker_Enabled = "securityandprivacy.peeker.enabled"; // bool
        /// <summary>
        /// This is a bool separate from Peeker_Enabled, so both can be set independently.
        /// </summary>
        public const string UserSetting_Peeker_WhenPresent = "securityandprivacy.peeker.whenpresent"; // bool
        // PeekerMap feature (Page Up or Page Down key push, simultaneous with Peeker)
        public const string Feature_PeekerMap = "securityandprivacy.peekermap";
        /// <summary>
        /// This is a feature separate from Peeker, even though the comments say it works together
        /// with Peeker.
        /// </summary>
        public const string UserSetting_PeekerMap_Enabled = "securityandprivacy.peekermap.enabled"; // bool
        // FaceId feature (auto-login w/ photo-ID scan)
        public const string Feature_FaceId = "securityandprivacy.blurscreen.faceid";
        /// <summary>
        /// FaceId is nested under the blurscreen path rather than directly under
        /// securityandprivacy.
        /// </summary>
        public const string UserSetting_FaceId_Enabled = "securityandprivacy.blurscreen.faceid.enabled"; // bool
        // WindowsHello feature
        public const string Feature_WindowsHello = "securityandprivacy.windowshello";

        // HighPrivacy feature (ultimate privacy protection)
        public const string Feature_HighPrivacy = "securityandprivacy.blurscreen.highprivacy";
        /// <summary>
        /// The feature path includes "blurscreen", but this setting and the Mode key do not, so the
        /// setting is not under its feature path. No value type is noted for either.
        /// </summary>
        public const string UserSetting_HighPrivacy_Enabled = "securityandprivacy.highprivacy.enabled";
        public const string UserSetting_HighPrivacy_Mode = "securityandprivacy.highprivacy.mode";

        // ============== ScreenLampInteractions module => keyboardlight module ==============
        // LightUpKeyboard feature
        public const string Feature_LightUpKeyboard = "keyboardlight.lightupkeyboard";
        /// <summary>
        /// LightUpKeyboard comes from a different module, ScreenLampInteractions, than the groups
        /// above.
        /// </summary>
        public const string UserSetting_LightUpKeyboard_Enabled = "keyboardlight.lightupkeyboard.enabled"; // bool
        // TurnOffLights feature (turn off lights when the user has left or slept)
        public const string Feature_TurnOffLights = "keyboardlight.turnofflights";
        /// <summary>
        /// This is a bool switch for turning lights off.
        /// </summary>
        public const string UserSetting_TurnOffLights_Enabled = "keyboardlight.turnofflights.enabled"; // bool
       
        /// <summary>
        /// The strategy value type is not noted, unlike most keys.
        /// </summary>
        public const string UserSetting_LightUpKeyboard_Strategy = "keyboardlight.lightupkeyboard.strategy";

        // ============== InteractionIntegration module => screentime module ==============
        // ScreenTime feature
        public const string Module_ScreenTime = "screentime";
        /// <summary>
        /// This is the screentime module-level switch. The per-feature switches below sit under the
        /// module path.
        /// </summary>
        public const string UserSetting_ScreenTime_Enabled = "screentime.enabled"; // bool
        /// <summary>
        /// Each enabled switch is the feature path plus ".enabled", for example
        /// "screentime.distancetoscreen" becomes "screentime.distancetoscreen.enabled".
        /// </summary>
        public const string UserSetting_ScreenTime_DistanceToScreen_Enabled = "screentime.distancetoscreen.enabled"; // bool
        /// <summary>
        /// This is the switch for the screen breaks feature.
        /// </summary>
        public const string UserSetting_ScreenTime_ScreenBreaks_Enabled = "screentime.screenbreaks.enabled"; // bool
        /// <summary>
        /// These feature paths are the ones to use for availability requests for each screentime
        /// feature.
        /// </summary>
        public const string Feature_ScreenTime_DistanceToScreen = "screentime.distancetoscreen";
        /// <summary>
        /// This is the screen breaks feature path.
        /// </summary>
        public const string Feature_ScreenTime_ScreenBreaks = "screentime.screenbreaks";

        // ============== InteractionIntegration module => pointer module ==============
        // WindowLookToMove feature
        public const string UserSetting_WindowLookToMove_Enabled = "pointer.windowlooktomove.enabled"; // bool
        /// <summary>
        /// This lives under the same "pointer" prefix as the mouse warp keys.
        /// </summary>
        public const string Feature_WindowLookToMove = "pointer.windowlooktomove";

        // ============== InteractionIntegration module => attentionmodule module ==============
        // InformationCenter feature
        public const string Feature_AttentionModuleEnablePlaceholder = "attentionmodule.feature.placeholder"; // bool

        // ============== InteractionIntegration module => vcam module ==============
        public const string UserSetting_VCam_Enabled = "vcam.enabled"; // bool
        /// <summary>
        /// All VCam keys start with this module path, "vcam".
        /// </summary>
        public const string Module_VCam = "vcam";
        // Privacy feature
        public const string UserSetting_VCam_PrivacyEnabled = "vcam.privacy.enabled"; // bool
        /// <summary>
        /// The value is a file path string, not a bool.
        /// </summary>
        public const string UserSetting_VCam_PrivacyImageFile = "vcam.privacy.imagefile"; // string (file path)
        /// <summary>
        /// This is the feature path for the privacy switch.
        /// </summary>
        public const string Feature_VCamPrivacy = "vcam.privacy";
        // Collaboration feature
        public const string UserSetting_VCam_CollaborationEnabled = "vcam.collaboration.enabled"; // bool
        /// <summary>
        /// This is the feature path for the collaboration switch.
        /// </summary>
        public const string Feature_VCamCollaboration = "vcam.collaboration";
        /// <summary>
        /// This key is not under "vcam.collaboration", even though it follows the collaboration
        /// keys.
        /// </summary>
        public const string UserSetting_VCam_AttentionHighlightEnabled = "vcam.attentionhighlightenabled"; // bool
        // Avatar feature
        public const string UserSetting_VCam_AvatarEnabled = "vcam.avatar.enabled"; // bool
        /// <summary>
        /// Setting this to true alongside AvatarEnabled turns off the attention highlight while the
        /// avatar is shown.
        /// </summary>
        public const string UserSetting_VCam_AvatarDisableAttentionHighlight = "vcam.avatar.disableattentionhighlight"; // bool
        /// <summary>
        /// The value is a string, marked as a file path even though the name says url.
        /// </summary>
        public const string UserSetting_VCam_AvatarUrl = "vcam.avatar.avatarurl"; // string (file path)
        /// <summary>
        /// FailedCriteria.RequiresAvatarDisabled pairs with this feature being on.
        /// </summary>
        public const string Feature_VCamAvatar = "vcam.avatar";

        // ============== BatterySaver module => module.batterysaver module ==============
        // Battery Saver module setting
        public const string UserSetting_BatterySaver_Enabled = "batterysaver.enabled"; // bool
        /// <summary>
        /// No value type or unit is noted for the threshold.
        /// </summary>
        public const string UserSetting_BatterySaver_Threshold = "batterysaver.threshold";
        /// <summary>
        /// This is a bool controlling battery saver notifications.
        /// </summary>
        public const string UserSetting_BatterySaver_NotificationEnabled = "batterysaver.notificationenabled"; // bool
        /// <summary>
        /// This is a bool, stored separately from Enabled.
        /// </summary>
        public const string UserSetting_BatterySaver_Activated = "batterysaver.activated"; // bool
        /// <summary>
        /// The module path "module.batterysaver" differs from the feature path "batterysaver",
        /// which is the prefix the setting keys use.
        /// </summary>
        public const string Module_BatterySaver = "module.batterysaver";
        /// <summary>
        /// The BatterySaver setting keys all start with this feature path.
        /// </summary>
        public const string Feature_BatterySaver = "batterysaver";
        
        // Foveated Privacy Setting
        public const string Feature_FoveatedPrivacy = "foveatedprivacy";
        /// <summary>
        /// This is a top-level bool switch with no module prefix.
        /// </summary>
        public const string UserSetting_FoveatedPrivacy_Enabled = "foveatedprivacy.enabled"; // bool
        
        /// <summary>
        /// These module paths are shared prefixes of the keys above, for example "power" for
        /// "power.dimscreen".
        /// </summary>
        public const string Module_Pointer = "pointer";
        /// <summary>
        /// This is the prefix of the DimScreen, StayAwake and WakeOnApproach keys.
        /// </summary>
        public const string Module_Power = "power";
        /// <summary>
        /// This is the prefix of the AutoLock, BlurScreen and Peeker keys.
        /// </summary>
        public const string Module_SecurityAndPrivacy = "securityandprivacy";
        /// <summary>
        /// This is the prefix of the LightUpKeyboard and TurnOffLights keys.
        /// </summary>
        public const string Module_KeyboardLight = "keyboardlight";
    }
}
