/*
 * Reports whether a feature or module, named by a string key, is available, by asking an
 * availability controller about the settings object that the key maps to. The constructor builds
 * one fixed table from keys to settings objects and five tables from justification values to
 * FailedCriteria flags. TryGetAvailability resolves the key to the object's runtime type, reads
 * that type's constraint level, and when the type is locked collects failed criteria from its
 * constraints through the five tables. Controller ConstraintChanged notifications are passed on as
 * AvailabilityChanged; the subscription is made in the constructor and removed on dispose.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.EyeX.Interaction.Settings.IpcContract;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Interaction.Foundation.ExperienceAppCommunication.InteractionSettings
{
    /// <summary>
    /// Holds a subscription to the controller's ConstraintChanged event from construction until
    /// disposal, so it should be disposed when no longer used.
    /// </summary>
    public class UserSettingsAvailabilityWrapper : DisposableBase, IUserSettingsAvailabilityWrapper
    {
        private readonly IUserSettings _userSettings;
        private readonly IAvailabilityController _availabilityController;
        /// <summary>
        /// Keys are dotted feature paths matched with the default case-sensitive string comparer.
        /// Several keys can point at the same object ("batterysaver" and "module.batterysaver" both
        /// hold BatterySaver), and lookups downstream go by the object's type.
        /// </summary>
        private readonly Dictionary<string, SettingsBase> _keyToSettingsObjectMapping;

        /// <summary>
        /// Each mapper turns the justifications of one constraint kind into FailedCriteria flags;
        /// GetFailedCriteriaFor runs all five and ORs their results.
        /// </summary>
        private readonly FailedCriteriaMapper<DisplayConfig> _displayConfigJustificationToFailedCriteriaMapping;
        private readonly FailedCriteriaMapper<TrackedMonitorStatus> _trackedMonitorJustificationFailedCriteriaMapping;
        private readonly FailedCriteriaMapper<WindowsVersionSupportedStatus> _windowsVersionSupportedFailedCriteriaMapping;
        private readonly FailedCriteriaMapper<BatterySaverStatus> _powerSourceJustificationFailedCriteriaMapping;
        private readonly FailedCriteriaMapper<AvatarFeatureStatus> _avatarEnabledJustificationFailedCriteriaMapping;

        /// <summary>
        /// Raised with empty event args on every controller constraint change, so handlers must
        /// call TryGetAvailability again to learn what changed.
        /// </summary>
        public event System.EventHandler AvailabilityChanged;

        public UserSettingsAvailabilityWrapper(IUserSettings userSettings, IAvailabilityController availabilityController)
        {
            _userSettings = userSettings;
            _availabilityController = availabilityController;
            // Subscribed before the tables are built; DisposeManagedResources removes this
            // handler.
            _availabilityController.ConstraintChanged += AvailabilityControllerOnConstraintChanged;
            // The settings objects are read from _userSettings once here and the references are
            // kept, so later lookups use these same instances. A duplicate key in this initializer
            // would throw ArgumentException when the wrapper is constructed.
            _keyToSettingsObjectMapping = new Dictionary<string, SettingsBase>
            {
                { "pointer", _userSettings.Pointers },
                { "power", _userSettings.Presence },
                { "windowscore", _userSettings.WindowsCore },
                { "securityandprivacy", _userSettings.Security },
                { "keyboardlight", _userSettings.KeyboardLightEffect },
                { "screentime", _userSettings.Screentime },
                { "vcam", _userSettings.VCam },
                { "module.batterysaver", _userSettings.BatterySaver },
                { "pointer.singlemonitormousewarp", _userSettings.Pointers.SingleMonitorMouseWarp },
                { "pointer.multimonitormousewarp", _userSettings.Pointers.MultiMonitorMouseWarp },
                { "power.stayawake", _userSettings.Presence.StayAwake },
                { "power.dimscreen", _userSettings.Presence.DimScreen },
                { "power.wakeapproach", _userSettings.Presence.WakeOnApproach },
                { "windowscore.appswitcher.alttab", _userSettings.WindowsCore.AppSwitcher.AltTab },
                { "windowscore.snapassist", _userSettings.WindowsCore.SnapAssist },
                { "windowscore.appswitcher", _userSettings.WindowsCore.AppSwitcher },
                { "windowscore.notificationdismiss", _userSettings.WindowsCore.ActionCenter.NotificationDismiss },
                { "securityandprivacy.autolock", _userSettings.Security.LockWindows },
                { "securityandprivacy.blurscreen", _userSettings.Security.BlurScreen },
                { "securityandprivacy.blurscreen.faceid", _userSettings.Security.BlurScreen.FaceId },
                { "securityandprivacy.blurscreen.highprivacy", _userSettings.Security.BlurScreen.HighPrivacyMode },
                { "securityandprivacy.peeker", _userSettings.Security.Peeker },
                { "securityandprivacy.peekermap", _userSettings.Security.PeekerMap },
                { "securityandprivacy.windowshello", _userSettings.Security.WindowsHello },
                { "keyboardlight.lightupkeyboard", _userSettings.KeyboardLightEffect.Keyboard },
                { "keyboardlight.turnofflights", _userSettings.Moonshot.Logo },
                { "screentime.distancetoscreen", _userSettings.Screentime.DistanceToScreen },
                { "screentime.screenbreaks", _userSettings.Screentime.ScreenBreaks },
                { "pointer.windowlooktomove", _userSettings.Pointers.WindowsLookToMove },
                { "attentionmodule.feature.placeholder", _userSettings.Pointers.AttentionModule },
                { "vcam.privacy", _userSettings.VCam.Privacy },
                { "vcam.collaboration", _userSettings.VCam.Collaboration },
                { "vcam.avatar", _userSettings.VCam.Avatar },
                { "batterysaver", _userSettings.BatterySaver },
                { "foveatedprivacy", _userSettings.Security.FoveatedPrivacy }
            };

            // Display configuration constraints are the only ones read through the
            // enumerable-constraint overload of Map; the other four mappers use the
            // single-justification overload.
            _displayConfigJustificationToFailedCriteriaMapping = new FailedCriteriaMapper<DisplayConfig>(new Dictionary<DisplayConfig, FailedCriteria>
            {
                {DisplayConfig.SingleMonitor, FailedCriteria.RequiresOneDisplayOnly},
                {DisplayConfig.MultipleMonitors, FailedCriteria.RequiresMultipleScreens},
                {DisplayConfig.NoDisplayDuplication, FailedCriteria.RequiresNoScreenDuplication},
                {DisplayConfig.SingleMonitorSpotlights, FailedCriteria.RequiresNoExternalScreen},
                {DisplayConfig.NoDisplayDuplicationSpotlights, FailedCriteria.RequiresNoDuplicationOnExternalScreen},
                {DisplayConfig.AnyMonitorSupportsWmiBrightness, FailedCriteria.RequiresDimmableScreen}
            });
            // Entries that map to FailedCriteria.None add no bits when ORed, so a satisfied status
            // leaves the flags unchanged.
            _trackedMonitorJustificationFailedCriteriaMapping = new FailedCriteriaMapper<TrackedMonitorStatus>(new Dictionary<TrackedMonitorStatus, FailedCriteria>
            {
                { TrackedMonitorStatus.NotTracked, FailedCriteria.RequiresTrackedMonitor },
                { TrackedMonitorStatus.Tracked, FailedCriteria.None }
            });
            _windowsVersionSupportedFailedCriteriaMapping = new FailedCriteriaMapper<WindowsVersionSupportedStatus>(new Dictionary<WindowsVersionSupportedStatus, FailedCriteria>
            {
                { WindowsVersionSupportedStatus.WindowsVersionUnsupported, FailedCriteria.RequiresSupportedWindowsVersion },
                { WindowsVersionSupportedStatus.WindowsVersionSupported, FailedCriteria.None }
            });
            _powerSourceJustificationFailedCriteriaMapping = new FailedCriteriaMapper<BatterySaverStatus>(new Dictionary<BatterySaverStatus, FailedCriteria>
            {
                { BatterySaverStatus.On, FailedCriteria.RequiresAcPowerSource },
                { BatterySaverStatus.Off, FailedCriteria.None }
            });
            _avatarEnabledJustificationFailedCriteriaMapping = new FailedCriteriaMapper<AvatarFeatureStatus>(new Dictionary<AvatarFeatureStatus, FailedCriteria>
            {
                { AvatarFeatureStatus.NotWhitelisted, FailedCriteria.RequiresAvatarDisabled },
                { AvatarFeatureStatus.Whitelisted, FailedCriteria.None }
            });
        }

        /// <summary>
        /// Returns false only when the key is unknown or the controller has no constraint level for
        /// the type; in both cases the outputs stay NotAvailable and None. A true result with
        /// Available always comes with failedCriteria None.
        /// </summary>
        public bool TryGetAvailability(string key, out Availability availability, out FailedCriteria failedCriteria)
        {
            availability = Availability.NotAvailable;
            failedCriteria = FailedCriteria.None;

            if (!_keyToSettingsObjectMapping.ContainsKey(key))
            {
                this.LogWarning($"No feature or module for {key} found");
                return false;
            }

            // Availability is looked up by runtime type, not by key, so two keys whose objects
            // share a type get the same answer.
            var type = _keyToSettingsObjectMapping[key].GetType();
            var constraintLevel = _availabilityController.GetConstraintLevel(type);

            if (constraintLevel == null)
            {
                this.LogWarning($"No constraint level found for feature or module for {key} found");
                return false;
            }

            // H11Locked is checked before Locked, so a level carrying both flags reports
            // NotAvailable rather than AvailableButDisabled.
            if (constraintLevel.Value.HasFlag(ConstraintLevel.H11Locked))
            {
                availability = Availability.NotAvailable;
                failedCriteria = GetFailedCriteriaFor(type);
                return true;
            }

            // Locked means the feature is shown but disabled; the failed criteria tell the caller
            // which requirements are unmet.
            if (constraintLevel.Value.HasFlag(ConstraintLevel.Locked))
            {
                availability = Availability.AvailableButDisabled;
                failedCriteria = GetFailedCriteriaFor(type);
                return true;
            }

            availability = Availability.Available;
            return true;
        }

        /// <summary>
        /// Combines the failed criteria from every constraint on the type. For example, a
        /// TrackedMonitorStatus justification of NotTracked together with a BatterySaverStatus
        /// justification of On gives RequiresTrackedMonitor | RequiresAcPowerSource.
        /// </summary>
        private FailedCriteria GetFailedCriteriaFor(System.Type type)
        {
            var flags = FailedCriteria.None;
            // Materialized once because the list is filtered five times below with OfType.
            var constraints = _availabilityController.ConstraintsFor(type).ToList();

            _displayConfigJustificationToFailedCriteriaMapping.Map(constraints.OfType<IJustifyingEnumerableConstraint<DisplayConfig>>(), ref flags);
            _trackedMonitorJustificationFailedCriteriaMapping.Map(constraints.OfType<IJustifyingConstraint<TrackedMonitorStatus>>(), ref flags);
            _windowsVersionSupportedFailedCriteriaMapping.Map(constraints.OfType<IJustifyingConstraint<WindowsVersionSupportedStatus>>(), ref flags);
            _powerSourceJustificationFailedCriteriaMapping.Map(constraints.OfType<IJustifyingConstraint<BatterySaverStatus>>(), ref flags);
            _avatarEnabledJustificationFailedCriteriaMapping.Map(constraints.OfType<IJustifyingConstraint<AvatarFeatureStatus>>(), ref flags);

            return flags;
        }

        /// <summary>
        /// Detaches from the controller so it no longer holds a reference to this wrapper and stops
        /// raising AvailabilityChanged through it.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            _availabilityController.ConstraintChanged -= AvailabilityControllerOnConstraintChanged;
            base.DisposeManagedResources();
        }

        private void AvailabilityControllerOnConstraintChanged(object sender, ConstraintChangedEventArgs constraintChangedEventArgs)
        {
            AvailabilityChanged?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Wraps one justification-to-flag table for a single justification enum type.
        /// </summary>
        private class FailedCriteriaMapper<TJustification>
        {
            private readonly IDictionary<TJustification, FailedCriteria> _mapper;

            public FailedCriteriaMapper(IDictionary<TJustification, FailedCriteria> mapper)
            {
                _mapper = mapper;
            }

            /// <summary>
            /// Justification values that are not in the table are skipped, so they never change the
            /// flags.
            /// </summary>
            public void Map(IEnumerable<IJustifyingEnumerableConstraint<TJustification>> constraints, ref FailedCriteria flags)
            {
                foreach (var justification in constraints.GetJustifications())
                {
                    FailedCriteria failedCriteria;
                    if (_mapper.TryGetValue(justification, out failedCriteria))
                    {
                        // Flags accumulate through the ref parameter, so bits already set by
                        // earlier mappers are kept.
                        flags |= failedCriteria;
                    }
                }
            }

            /// <summary>
            /// Same lookup and OR as the enumerable overload, but for constraints that carry a
            /// single justification.
            /// </summary>
            public void Map(IEnumerable<IJustifyingConstraint<TJustification>> constraints, ref FailedCriteria flags)
            {
                foreach (var justification in constraints.GetJustifications())
                {
                    FailedCriteria failedCriteria;
                    if (_mapper.TryGetValue(justification, out failedCriteria))
                    {
                        flags |= failedCriteria;
                    }
                }
            }
        }
    }
}
