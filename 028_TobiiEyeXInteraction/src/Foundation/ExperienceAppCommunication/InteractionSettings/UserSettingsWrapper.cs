/*
 * Exposes a fixed set of user settings through string-keyed get and set calls. The constructor
 * maps each dotted lowercase key to a settings object and a property name. TryGetValue and
 * TrySetValue look the key up and reach the property through the non-public GetPropertyValue and
 * SetPropertyValue methods of SettingsBase; these are found by reflection and cached in static
 * fields. Values travel as strings, and before a set is applied the string is checked by
 * converting it with the property type's TypeConverter. Updates from the wrapped settings are
 * forwarded as a plain SettingsUpdated event until disposal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Microsoft.VisualStudio.Threading;
using Tobii.EyeX.Interaction.Settings.Configuration.Pointers;
using Tobii.EyeX.Interaction.Settings.Configuration.Presence;
using Tobii.EyeX.Interaction.Settings.Configuration.BatterySaver;
using Tobii.EyeX.Interaction.Settings.Configuration.FoveatedPrivacy;
using Tobii.EyeX.Interaction.Settings.Configuration.KeyboardLight;
using Tobii.EyeX.Interaction.Settings.Configuration.Moonshot;
using Tobii.EyeX.Interaction.Settings.Configuration.Screentime;
using Tobii.EyeX.Interaction.Settings.Configuration.VCam;
using Tobii.EyeX.Interaction.Settings.Configuration.WindowsCore;
using Tobii.EyeX.Interaction.Settings.Configuration.WindowsCore.ActionCenter;

namespace Tobii.EyeX.Interaction.Foundation.ExperienceAppCommunication.InteractionSettings
{
    public class UserSettingsWrapper : DisposableBase, IUserSettingsWrapper
    {
        /// <summary>
        /// Wrapped settings root; its sub-objects are captured into the mapping once, in the
        /// constructor.
        /// </summary>
        private readonly IUserSettings _userSettings;
        /// <summary>
        /// Maps each key to its target using the default comparer, so keys match case-sensitively
        /// and must be written exactly as in the table.
        /// </summary>
        private readonly Dictionary<string, SettingPropertyInfo> _keyToSettingsPropertyMapping;
        /// <summary>
        /// Reflected SettingsBase.GetPropertyValue, resolved on the first read and shared by all
        /// instances.
        /// </summary>
        private static System.Reflection.MethodInfo _getter;
        /// <summary>
        /// Reflected SettingsBase.SetPropertyValue, resolved on the first write and shared by all
        /// instances.
        /// </summary>
        private static System.Reflection.MethodInfo _setter;

        public UserSettingsWrapper(IUserSettings userSettings)
        {
            _userSettings = userSettings;
            // Subscribed for the wrapper's lifetime; DisposeManagedResources removes this handler.
            _userSettings.SettingsUpdated += UserSettingsOnSettingsUpdated;
            // Each entry stores the settings object reached at construction plus a property name.
            // nameof yields only the member name, so nameof(PeekerSettings.Enabled) used for
            // PeekerMap is just "Enabled" and is resolved on PeekerMap's own runtime type. A
            // duplicate key would throw ArgumentException here and fail construction. A new entry
            // needs a public property of that name on the object so its type can be found.
            _keyToSettingsPropertyMapping = new Dictionary<string, SettingPropertyInfo>
            {
                {
                    "pointer.singlemonitormousewarp.enabled",
                    new SettingPropertyInfo(_userSettings.Pointers.SingleMonitorMouseWarp, nameof(SingleMonitorMouseWarpSettings.Enabled))
                },
                {
                    "pointer.singlemonitormousewarp.trigger",
                    new SettingPropertyInfo(_userSettings.Pointers.SingleMonitorMouseWarp, nameof(SingleMonitorMouseWarpSettings.Trigger))
                },
                {
                    "pointer.singlemonitormousewarp.shortcut",
                    new SettingPropertyInfo(_userSettings.Pointers.SingleMonitorMouseWarp, nameof(SingleMonitorMouseWarpSettings.Shortcut))
                },
                {
                    "pointer.singlemonitormousewarp.performclick",
                    new SettingPropertyInfo(_userSettings.Pointers.SingleMonitorMouseWarp, nameof(SingleMonitorMouseWarpSettings.ShouldPerformMouseClickOnRelease))
                },
                {
                    "pointer.multimonitormousewarp.enabled",
                    new SettingPropertyInfo(_userSettings.Pointers.MultiMonitorMouseWarp, nameof(MultiMonitorMouseWarpSettings.Enabled))
                },
                {
                    "pointer.multimonitormousewarp.trigger",
                    new SettingPropertyInfo(_userSettings.Pointers.MultiMonitorMouseWarp, nameof(MultiMonitorMouseWarpSettings.Trigger))
                },
                {
                    "pointer.multimonitormousewarp.shortcut",
                    new SettingPropertyInfo(_userSettings.Pointers.MultiMonitorMouseWarp, nameof(MultiMonitorMouseWarpSettings.Shortcut))
                },
                {
                    "pointer.multimonitormousewarp.target",
                    new SettingPropertyInfo(_userSettings.Pointers.MultiMonitorMouseWarp, nameof(MultiMonitorMouseWarpSettings.Target))
                },
                {
                    "power.dimscreen.enabled",
                    new SettingPropertyInfo(_userSettings.Presence.DimScreen, nameof(DimScreenSettings.Enabled))
                },
                {
                    "power.dimscreen.timeout",
                    new SettingPropertyInfo(_userSettings.Presence.DimScreen, nameof(DimScreenSettings.DimScreenTimeoutS))
                },
                {
                    "power.dimscreen.presencetimeout",
                    new SettingPropertyInfo(_userSettings.Presence.DimScreen, nameof(DimScreenSettings.DimScreenPresenceTimeoutS))
                },
                {
                    "power.stayawake.enabled",
                    new SettingPropertyInfo(_userSettings.Presence.StayAwake, nameof(StayAwakeSettings.Enabled))
                },
                {
                    "power.wakeonapproach.enabled",
                    new SettingPropertyInfo(_userSettings.Presence.WakeOnApproach, nameof(WakeOnApproachSettings.Enabled))
                },
                {
                    "windowscore.appswitcher.enabled",
                    new SettingPropertyInfo(_userSettings.WindowsCore.AppSwitcher, nameof(AppSwitcherSettings.Enabled))
                },
                {
                    "windowscore.appswitcher.alttab.enabled",
                    new SettingPropertyInfo(_userSettings.WindowsCore.AppSwitcher.AltTab, nameof(AltTabSettings.Enabled))
                },
                {
                    "windowscore.snapassist.enabled",
                    new SettingPropertyInfo(_userSettings.WindowsCore.SnapAssist, nameof(SnapAssistSettings.Enabled))
                },
                {
                    "windowscore.actioncenter.notificationdismiss.enabled",
                    new SettingPropertyInfo(_userSettings.WindowsCore.ActionCenter.NotificationDismiss, nameof(NotificationDismissSettings.Enabled))
                },
                {
                    "securityandprivacy.autolock.enabled",
                    new SettingPropertyInfo(_userSettings.Security.LockWindows, nameof(LockWindowsSettings.Enabled))
                },
                {
                    "securityandprivacy.autolock.timeout",
                    new SettingPropertyInfo(_userSettings.Security.LockWindows, nameof(LockWindowsSettings.LockWindowsTimeoutS))
                },
                {
                    "securityandprivacy.blurscreen.enabled",
                    new SettingPropertyInfo(_userSettings.Security.BlurScreen, nameof(BlurScreenSettings.Enabled))
                },
                {
                    "securityandprivacy.peeker.enabled",
                    new SettingPropertyInfo(_userSettings.Security.Peeker, nameof(PeekerSettings.Enabled))
                },
                {
                    "securityandprivacy.peeker.whenpresent",
                    new SettingPropertyInfo(_userSettings.Security.Peeker, nameof(PeekerSettings.WhenPresent))
                },
                {
                    "securityandprivacy.peekermap.enabled",
                    new SettingPropertyInfo(_userSettings.Security.PeekerMap, nameof(PeekerSettings.Enabled))
                },
                {
                    "securityandprivacy.blurscreen.faceid.enabled",
                    new SettingPropertyInfo(_userSettings.Security.BlurScreen.FaceId, nameof(FaceIdSettings.Enabled))
                },
                {
                    "securityandprivacy.highprivacy.enabled",
                    new SettingPropertyInfo(_userSettings.Security.BlurScreen.HighPrivacyMode, nameof(HighPrivacyModeSettings.Enabled))
                },
                {
                    "securityandprivacy.highprivacy.mode",
                    new SettingPropertyInfo(_userSettings.Security.BlurScreen.HighPrivacyMode, nameof(HighPrivacyModeSettings.Mode))
                },
                {
                    "keyboardlight.lightupkeyboard.enabled",
                    new SettingPropertyInfo(_userSettings.KeyboardLightEffect.Keyboard, nameof(KeyboardLightEffectSettings.Enabled))
                },
                {
                    "keyboardlight.lightupkeyboard.strategy",
                    new SettingPropertyInfo(_userSettings.Moonshot.Keyboard, nameof(KeyboardSettings.Strategy))
                },
                {
                    "keyboardlight.turnofflights.enabled",
                    new SettingPropertyInfo(_userSettings.Moonshot.Logo, nameof(LogoSettings.Enabled))
                },
                {
                    "screentime.enabled",
                    new SettingPropertyInfo(_userSettings.Screentime, nameof(ScreentimeSettings.Enabled))
                },
                {
                    "screentime.distancetoscreen.enabled",
                    new SettingPropertyInfo(_userSettings.Screentime.DistanceToScreen, nameof(DistanceToScreenSettings.Enabled))
                },
                {
                    "screentime.screenbreaks.enabled",
                    new SettingPropertyInfo(_userSettings.Screentime.ScreenBreaks, nameof(ScreenBreaksSettings.Enabled))
                },
                {
                    "pointer.windowlooktomove.enabled",
                    new SettingPropertyInfo(_userSettings.Pointers.WindowsLookToMove, nameof(WindowsLookToMoveSettings.Enabled))
                },
                {
                    "vcam.enabled",
                    new SettingPropertyInfo(_userSettings.VCam, nameof(VCamSettings.Enabled))
                },
                {
                    "vcam.privacy.enabled",
                    new SettingPropertyInfo(_userSettings.VCam.Privacy, nameof(VCamPrivacySettings.Enabled))
                },
                {
                    "vcam.privacy.imagefile",
                    new SettingPropertyInfo(_userSettings.VCam.Privacy, nameof(VCamPrivacySettings.BackgroundImageFile))
                },
                {
                    "vcam.collaboration.enabled",
                    new SettingPropertyInfo(_userSettings.VCam.Collaboration, nameof(VCamCollaborationSettings.Enabled))
                },
                {
                    "vcam.attentionhighlightenabled",
                    new SettingPropertyInfo(_userSettings.VCam.Collaboration, nameof(VCamCollaborationSettings.AttentionHighlightEnabled))
                },
                {
                    "vcam.avatar.enabled",
                    new SettingPropertyInfo(_userSettings.VCam.Avatar, nameof(VCamAvatarSettings.Enabled))
                },
                {
                    "vcam.avatar.disableattentionhighlight",
                    new SettingPropertyInfo(_userSettings.VCam.Avatar, nameof(VCamAvatarSettings.DisableAttentionHighlight))
                },
                {
                    "vcam.avatar.avatarurl",
                    new SettingPropertyInfo(_userSettings.VCam.Avatar, nameof(VCamAvatarSettings.AvatarUrl))
                },
                {
                    "batterysaver.enabled",
                    new SettingPropertyInfo(_userSettings.BatterySaver, nameof(BatterySaverSettings.Enabled))
                },
                {
                    "batterysaver.threshold",
                    new SettingPropertyInfo(_userSettings.BatterySaver, nameof(BatterySaverSettings.Threshold))
                },
                {
                    "batterysaver.notificationenabled",
                    new SettingPropertyInfo(_userSettings.BatterySaver, nameof(BatterySaverSettings.NotificationEnabled))
                },
                {
                    "batterysaver.activated",
                    new SettingPropertyInfo(_userSettings.BatterySaver,nameof(BatterySaverSettings.Activated))
                },
                {
                    "foveatedprivacy.enabled",
                    new SettingPropertyInfo(_userSettings.Security.FoveatedPrivacy, nameof(FoveatedPrivacySettings.Enabled))
                }
            };
        }

        /// <summary>
        /// Raised with EventArgs.Empty whenever the wrapped settings report an update; which
        /// setting changed is not passed on.
        /// </summary>
        public event EventHandler SettingsUpdated;

        protected override void DisposeManagedResources()
        {
            _userSettings.SettingsUpdated -= UserSettingsOnSettingsUpdated;
            // The handler is removed before base disposal runs, so later updates from the settings
            // no longer reach SettingsUpdated.
            base.DisposeManagedResources();
        }

        /// <summary>
        /// Returns false with value null for an unknown key. For a known key it returns true even
        /// when the reflected getter yields null. A null key throws ArgumentNullException from the
        /// dictionary.
        /// </summary>
        public bool TryGetValue(string key, out string value)
        {
            value = null;

            if (!_keyToSettingsPropertyMapping.ContainsKey(key))
            {
                this.LogWarning($"No setting for {key} found");

                return false;
            }

            var settingsPropertyInfo = _keyToSettingsPropertyMapping[key];
            // Reads through the reflected getter; a result that is not a string comes back as null
            // because of the as cast in GetProperty.
            value = GetProperty(settingsPropertyInfo.SettingsObject, settingsPropertyInfo.PropertyName);

            return true;
        }

        /// <summary>
        /// Returns false for an unknown key or when the string does not convert to the property's
        /// type. Otherwise the raw string is handed to the settings object and true is returned.
        /// </summary>
        public bool TrySetValue(string key, string value)
        {
            if (!_keyToSettingsPropertyMapping.ContainsKey(key))
            {
                this.LogWarning($"No setting for {key} found");

                return false;
            }

            var settingsPropertyInfo = _keyToSettingsPropertyMapping[key];
            // PropertyType was fixed when the mapping was built, so validation uses the declared
            // type of the target property.
            return TrySetProperty(settingsPropertyInfo.SettingsObject, settingsPropertyInfo.PropertyName, settingsPropertyInfo.PropertyType, value);
        }

        /// <summary>
        /// Adapter for the Task-returning SettingsUpdated delegate of the settings: raises the
        /// wrapper's event synchronously and returns an already completed task.
        /// </summary>
        private Task UserSettingsOnSettingsUpdated(object sender, SettingsUpdatedEventArgs settingsUpdatedEventArgs)
        {
            SettingsUpdated?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        private static string GetProperty(object settingsObject, string propertyName)
        {
            // Lazy lookup with BindingFlags.Instance | NonPublic. If no such method exists, the
            // field stays null, the lookup repeats on each call and null is returned.
            if (_getter == null)
            {
                _getter = typeof(SettingsBase).GetMethod("GetPropertyValue",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            }

            // Invoked on the given settings object with the property name as its only argument.
            return _getter?.Invoke(settingsObject, new object[] { propertyName }) as string;
        }

        private static bool TrySetProperty(object settingsObject, string propertyName, Type propertyType, string value)
        {
            if (_setter == null)
            {
                _setter = typeof(SettingsBase).GetMethod("SetPropertyValue",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            }

            // This step only validates, and the converted object is discarded. For an int
            // property, "30" converts and passes, while "abc" throws and is rejected.
            try
            {
                var propertyConverter = TypeDescriptor.GetConverter(propertyType);
                propertyConverter.ConvertFromString(value);
            }
            catch
            {
                settingsObject.LogWarning($"Can't convert {value} to type {propertyType.Name} for property {propertyName}");
                return false;
            }

            // The original string, not the converted value, is passed, with the arguments in the
            // order value then property name.
            _setter?.Invoke(settingsObject, new object[] { value, propertyName });

            return true;
        }

        /// <summary>
        /// Binds one key to a settings object and property. PropertyType is looked up once by name
        /// among the runtime type's public properties and is null when none matches.
        /// </summary>
        private class SettingPropertyInfo
        {
            public SettingPropertyInfo(SettingsBase settingsObject, string propertyName)
            {
                SettingsObject = settingsObject;
                PropertyName = propertyName;
                PropertyType = settingsObject.GetType().GetProperty(propertyName)?.PropertyType;
            }

            /// <summary>
            /// Held by reference, so reads and writes act on the live settings instance captured at
            /// construction.
            /// </summary>
            public SettingsBase SettingsObject { get; }
            public string PropertyName { get; }
            public Type PropertyType { get; }
        }
    }
}
