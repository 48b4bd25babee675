/*
 * Exposes a fixed set of user settings through string keys for getting and setting values. Each
 * dotted key maps to a settings object and a property name. Values stay strings in both directions
 * and are read and written through SettingsBase's non-public GetPropertyValue and SetPropertyValue
 * methods, which are found by reflection. Before a write, the string is test-converted with the
 * property type's TypeConverter, so a value that cannot be parsed is refused instead of stored.
 * The wrapper re-raises the underlying SettingsUpdated event without its arguments, and detaches
 * from it on dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Core.ExperienceAppCommunication.InteractionSettings
{
    public class UserSettingsWrapper : DisposableBase, IUserSettingsWrapper
    {
        /// <summary>
        /// Binds one key to a settings object instance and a property name, and records the
        /// property's type once so conversions can be checked on every set.
        /// </summary>
        private class SettingPropertyInfo
        {

            public SettingPropertyInfo(SettingsBase settingsObject, string propertyName)
            {
                SettingsObject = settingsObject;
                PropertyName = propertyName;
                // PropertyType is null when the runtime type of the settings object has no public
                // property with this name.
                PropertyType = settingsObject.GetType().GetProperty(propertyName)?.PropertyType;
            }

            public SettingsBase SettingsObject { get; }

            public string PropertyName { get; }

            public Type PropertyType { get; }
        }


        
        private readonly IUserSettings _userSettings;
        
        /// <summary>
        /// Static reflection caches shared by all instances; they are looked up lazily on the first
        /// get or set.
        /// </summary>
        private static MethodInfo _getter;
        private static MethodInfo _setter;

        /// <summary>
        /// Uses the default string comparer, so keys are case-sensitive. Several keys can point at
        /// the same settings object with different property names.
        /// </summary>
        private readonly Dictionary<string, SettingPropertyInfo> _keyToSettingsPropertyMapping;

        public event EventHandler SettingsUpdated;

        public UserSettingsWrapper(IUserSettings userSettings)
        {
            _userSettings = userSettings;

            _userSettings.SettingsUpdated += UserSettingsOnSettingsUpdated;
            
            // Each entry reads its sub-object of _userSettings once, here, so the mapping keeps
            // references to the sub-objects that existed at construction.
            _keyToSettingsPropertyMapping = new Dictionary<string, SettingPropertyInfo>
            {
                {"pointer.singlemonitormousewarp.enabled", new SettingPropertyInfo(_userSettings.Pointers.SingleMonitorMouseWarp, "Enabled")},
                {"pointer.singlemonitormousewarp.trigger", new SettingPropertyInfo(_userSettings.Pointers.SingleMonitorMouseWarp, "Trigger")},
                {"pointer.singlemonitormousewarp.shortcut", new SettingPropertyInfo(_userSettings.Pointers.SingleMonitorMouseWarp, "Shortcut")},
                {"pointer.singlemonitormousewarp.performclick", new SettingPropertyInfo(_userSettings.Pointers.SingleMonitorMouseWarp, "ShouldPerformMouseClickOnRelease")},
                {"pointer.multimonitormousewarp.enabled", new SettingPropertyInfo(_userSettings.Pointers.MultiMonitorMouseWarp, "Enabled")},
                {"pointer.multimonitormousewarp.trigger", new SettingPropertyInfo(_userSettings.Pointers.MultiMonitorMouseWarp, "Trigger")},
                {"pointer.multimonitormousewarp.shortcut", new SettingPropertyInfo(_userSettings.Pointers.MultiMonitorMouseWarp, "Shortcut")},
                {"pointer.multimonitormousewarp.target", new SettingPropertyInfo(_userSettings.Pointers.MultiMonitorMouseWarp, "Target")},
                {"power.dimscreen.enabled", new SettingPropertyInfo(_userSettings.Presence.DimScreen, "Enabled")},
                {"power.dimscreen.timeout", new SettingPropertyInfo(_userSettings.Presence.DimScreen, "DimScreenTimeoutS")},
                {"power.dimscreen.presencetimeout", new SettingPropertyInfo(_userSettings.Presence.DimScreen, "DimScreenPresenceTimeoutS")},
                {"power.stayawake.enabled", new SettingPropertyInfo(_userSettings.Presence.StayAwake, "Enabled")},
                {"power.turnonscreen.enabled", new SettingPropertyInfo(_userSettings.Presence.TurnOnDisplay, "Enabled")},
                {"power.wakeongaze.enabled", new SettingPropertyInfo(_userSettings.Presence.WakeOnGaze, "Enabled")},
                {"power.wakeonapproach.enabled", new SettingPropertyInfo(_userSettings.Presence.WakeOnApproach, "Enabled")},
                {"windowscore.appswitcher.enabled", new SettingPropertyInfo(_userSettings.WindowsCore.AppSwitcher, "Enabled")},
                {"windowscore.appswitcher.alttab.enabled", new SettingPropertyInfo(_userSettings.WindowsCore.AppSwitcher.AltTab, "Enabled")},
                {"windowscore.appswitcher.wintab.enabled", new SettingPropertyInfo(_userSettings.WindowsCore.AppSwitcher.WinTab, "Enabled")},
                {"windowscore.snapassist.enabled", new SettingPropertyInfo(_userSettings.WindowsCore.SnapAssist, "Enabled")},
                { "windowscore.actioncenter.notificationdismiss.enabled", new SettingPropertyInfo(_userSettings.WindowsCore.ActionCenter.NotificationDismiss, "Enabled")}, 
                {"securityandprivacy.autolock.enabled", new SettingPropertyInfo(_userSettings.Security.LockWindows, "Enabled")},
                {"securityandprivacy.autolock.timeout", new SettingPropertyInfo(_userSettings.Security.LockWindows, "LockWindowsTimeoutS")},
                {"securityandprivacy.blurscreen.enabled", new SettingPropertyInfo(_userSettings.Security.BlurScreen, "Enabled")},
                {"securityandprivacy.peeker.enabled", new SettingPropertyInfo(_userSettings.Security.Peeker, "Enabled")},
                {"securityandprivacy.peeker.whenpresent", new SettingPropertyInfo(_userSettings.Security.Peeker, "WhenPresent")},
                {"securityandprivacy.peekermap.enabled", new SettingPropertyInfo(_userSettings.Security.PeekerMap, "Enabled")},
                {"securityandprivacy.blurscreen.faceid.enabled", new SettingPropertyInfo(_userSettings.Security.BlurScreen.FaceId, "Enabled")},
                {"securityandprivacy.highprivacy.enabled", new SettingPropertyInfo(_userSettings.Security.BlurScreen.HighPrivacyMode, "Enabled")},
                {"securityandprivacy.highprivacy.mode", new SettingPropertyInfo(_userSettings.Security.BlurScreen.HighPrivacyMode, "Mode")},
                {"securityandprivacy.highprivacy.hashighestprivacy.enabled", new SettingPropertyInfo(_userSettings.Security.BlurScreen.HighPrivacyMode.HasHighestPrivacyMode, "Enabled")},
                { "precisiontouchpad.scroll.enabled", new SettingPropertyInfo(_userSettings.PrecisionTouchpad.Scroll, "Enabled")},
                { "precisiontouchpad.warp.enabled", new SettingPropertyInfo(_userSettings.PrecisionTouchpad.Warp, "Enabled")},
                { "precisiontouchpad.eyetouchwarp.enabled", new SettingPropertyInfo(_userSettings.PrecisionTouchpad.EyeTouchWarp, "Enabled")},
                {"synapticstouchpad.scroll.enabled", new SettingPropertyInfo(_userSettings.Touchpad.GazeScroll, "Enabled")},
                {"synapticstouchpad.scrollandzoom.enabled", new SettingPropertyInfo(_userSettings.Touchpad.TouchpadPinch, "Enabled")},
                {"synapticstouchpad.touchclick.enabled", new SettingPropertyInfo(_userSettings.Touchpad.TouchClick, "Enabled")},
                {"synapticstouchpad.warp.enabled", new SettingPropertyInfo(_userSettings.Touchpad.WarpInstantly, "Enabled")},
                {"keyboardlight.lightupkeyboard.enabled", new SettingPropertyInfo(_userSettings.KeyboardLightEffect.Keyboard, "Enabled")},
                {"keyboardlight.lightupkeyboard.strategy", new SettingPropertyInfo(_userSettings.Moonshot.Keyboard, "Strategy")},
                {"keyboardlight.turnofflights.enabled", new SettingPropertyInfo(_userSettings.Moonshot.Logo, "Enabled")},
                {"screentime.enabled", new SettingPropertyInfo(_userSettings.Screentime, "Enabled")},
                {"screentime.distancetoscreen.enabled", new SettingPropertyInfo(_userSettings.Screentime.DistanceToScreen, "Enabled")},
                {"screentime.screenbreaks.enabled", new SettingPropertyInfo(_userSettings.Screentime.ScreenBreaks, "Enabled")},
                {"screentime.movement.enabled", new SettingPropertyInfo(_userSettings.Screentime.Movement, "Enabled")},
                {"pointer.windowlooktomove.enabled", new SettingPropertyInfo(_userSettings.Pointers.WindowsLookToMove, "Enabled")},
                {"pointer.windowlooktomove.numberofcompanionscreenregion", new SettingPropertyInfo(_userSettings.Pointers.WindowsLookToMove, "NumberOfCompanionScreenRegions")},
                { "pointer.windowlooktomove.companionscreenenabled", new SettingPropertyInfo(_userSettings.Pointers.WindowsLookToMove, "CompanionScreenEnabled")}
            };
        }

        /// <summary>
        /// Detaches from the settings event so that the wrapped settings no longer reference this
        /// wrapper.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            _userSettings.SettingsUpdated -= UserSettingsOnSettingsUpdated;
            base.DisposeManagedResources();
        }

        /// <summary>
        /// An unknown key gives false with a null value. A known key gives true even when the
        /// getter produces null.
        /// </summary>
        public bool TryGetValue(string key, out string value)
        {
            value = null;

            if (!_keyToSettingsPropertyMapping.ContainsKey(key))
            {
                this.LogWarning($"No setting for {key} found");
                return false;
            }

            var propertyInfo = _keyToSettingsPropertyMapping[key];
            // For example, "power.dimscreen.timeout" reads DimScreenTimeoutS from the
            // Presence.DimScreen object, in whatever string form GetPropertyValue returns.
            value = GetProperty(propertyInfo.SettingsObject, propertyInfo.PropertyName);
            return true;
        }

        /// <summary>
        /// Returns false for an unknown key or for a value that cannot be converted to the
        /// property's type; otherwise it calls the setter and returns true.
        /// </summary>
        public bool TrySetValue(string key, string value)
        {
            if (!_keyToSettingsPropertyMapping.ContainsKey(key))
            {
                this.LogWarning($"No setting for {key} found");
                return false;
            }

            var propertyInfo = _keyToSettingsPropertyMapping[key];
            return TrySetProperty(propertyInfo.SettingsObject, propertyInfo.PropertyName, propertyInfo.PropertyType, value);
        }

        /// <summary>
        /// The SettingsUpdatedEventArgs are dropped, so subscribers learn only that something
        /// changed and must read the values again.
        /// </summary>
        private void UserSettingsOnSettingsUpdated(object sender, SettingsUpdatedEventArgs settingsUpdatedEventArgs)
        {
            SettingsUpdated?.Invoke(this, EventArgs.Empty);
        }

        private static string GetProperty(object settingsObject, string propertyName)
        {
            // If the lookup finds nothing, _getter stays null, the search is repeated on the next
            // call, and the null-conditional call below returns null.
            if (_getter == null)
            {
                _getter = typeof(SettingsBase).GetMethod("GetPropertyValue", BindingFlags.NonPublic | BindingFlags.Instance);
            }

            // The only argument is the property name; a result that is not a string becomes null
            // through the "as" cast.
            return _getter?.Invoke(settingsObject, new object[] {propertyName}) as string;
        }

        private static bool TrySetProperty(object settingsObject, string propertyName, Type propertyType, string value)
        {
            if (_setter == null)
            {
                _setter = typeof(SettingsBase).GetMethod("SetPropertyValue", BindingFlags.NonPublic | BindingFlags.Instance);
            }

            try
            {
                // The converted result is discarded, because the conversion only validates the
                // input. For example, "abc" for an int property throws and is rejected, while "30"
                // passes and the original string "30" is what reaches the setter.
                TypeDescriptor.GetConverter(propertyType).ConvertFromString(value);
            }
            catch
            {
                // The warning is logged with the settings object as its source.
                settingsObject.LogWarning($"Can't convert {value} to type {propertyType.Name} for property {propertyName}");
                return false;
            }

            // The setter takes the value first and the property name second, the reverse of how
            // the getter is called.
            _setter?.Invoke(settingsObject, new object[] {value, propertyName});
            return true;
        }
    }
}
