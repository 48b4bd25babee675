/*
 * Turns constraint-driven availability from an availability controller into the Availability and
 * FailedCriteria values that string-keyed feature areas ask for. A caller passes a dotted key, and
 * the key is resolved to a settings object from the user settings tree. The runtime type of that
 * object is what the controller is queried with, first for a constraint level and then, when the
 * level is Incorrect or Warning, for the constraints behind it. Those constraints' justification
 * enums are turned into FailedCriteria bits through four lookup tables built once in the
 * constructor. Constraint changes from the controller are passed on as a bare AvailabilityChanged
 * event until the object is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.EyeX.Interaction.Settings.IpcContract;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Core.ExperienceAppCommunication.InteractionSettings
{
    // Hack class to make old feature areas work with new availability controllers (Constraint driven availability)
    public class UserSettingsAvailabilityWrapper : DisposableBase, IUserSettingsAvailabilityWrapper
    {
        /// <summary>
        /// Read only in the constructor to fill the key table; no method uses it afterwards.
        /// </summary>
        private readonly IUserSettings _userSettings;
        /// <summary>
        /// Queried on every availability lookup, and subscribed to for ConstraintChanged from
        /// construction until DisposeManagedResources runs.
        /// </summary>
        private readonly IAvailabilityController _availabilityController;

        /// <summary>
        /// Only the runtime type of each value matters to lookups, so two keys whose objects share
        /// a type get the same answer. Keys are compared with the default case-sensitive string
        /// comparer, so callers must pass them in lower case exactly as listed.
        /// </summary>
        private readonly Dictionary<string, SettingsBase> _keyToSettingsObjectMapping;

        /// <summary>
        /// One table per justification enum. A justification missing from its table adds nothing to
        /// the result.
        /// </summary>
        private readonly FailedCriteriaMapper<DisplayConfig> _displayConfigJustificationToFailedCriteriaMapping;
        private readonly FailedCriteriaMapper<SynapticsTouchpadDriverError> _synapticsJustificationToFailedCriteriaMapping;
        private readonly FailedCriteriaMapper<TrackedMonitorStatus> _trackedMonitorJustificationFailedCriteriaMapping;
        private readonly FailedCriteriaMapper<WindowsVersionSupportedStatus> _windowsVersionSupportedFailedCriteriaMapping;

        /// <summary>
        /// Raised with EventArgs.Empty, so subscribers learn only that something changed and must
        /// call TryGetAvailability again for the new state.
        /// </summary>
        public event EventHandler AvailabilityChanged;

        public UserSettingsAvailabilityWrapper(IUserSettings userSettings, IAvailabilityController availabilityController)
        {
            _userSettings = userSettings;
            _availabilityController = availabilityController;
            // Subscribing here keeps the wrapper reachable from the controller until disposal
            // removes the handler.
            availabilityController.ConstraintChanged += AvailabilityControllerOnConstraintChanged;

            // Legacy key to SettingsBase mapping
            _keyToSettingsObjectMapping = new Dictionary<string, SettingsBase>
            {
                //Area
                {"pointer", _userSettings.Pointers},
                {"power", _userSettings.Presence},
                {"precisiontouchpad", _userSettings.PrecisionTouchpad},
                {"synapticstouchpad", _userSettings.Touchpad},
                {"windowscore", _userSettings.WindowsCore},
                {"securityandprivacy", _userSettings.Security},
                {"keyboardlight", _userSettings.KeyboardLightEffect},
                {"screentime", _userSettings.Screentime},

                //Features
                {"pointer.singlemonitormousewarp", _userSettings.Pointers.SingleMonitorMouseWarp},
                {"pointer.multimonitormousewarp", _userSettings.Pointers.MultiMonitorMouseWarp},
                {"power.stayawake", _userSettings.Presence.StayAwake},
                {"power.dimscreen", _userSettings.Presence.DimScreen},
                {"power.turnonscreen", _userSettings.Presence.TurnOnDisplay},
                {"power.wakeongaze", _userSettings.Presence.WakeOnGaze},
                {"power.wakeapproach", _userSettings.Presence.WakeOnApproach},
                {"precisiontouchpad.warp", _userSettings.PrecisionTouchpad.Warp},
                {"precisiontouchpad.scroll", _userSettings.PrecisionTouchpad.Scroll},
                {"precisiontouchpad.eyetouchwarp", _userSettings.PrecisionTouchpad.EyeTouchWarp},
                {"synapticstouchpad.touchclick", _userSettings.Touchpad.TouchClick},
                {"synapticstouchpad.scrollandzoom", _userSettings.Touchpad.TouchpadPinch},
                {"synapticstouchpad.warp", _userSettings.Touchpad.WarpInstantly},
                {"synapticstouchpad.scroll", _userSettings.Touchpad.GazeScroll},
                {"windowscore.appswitcher.alttab", _userSettings.WindowsCore.AppSwitcher.AltTab},
                {"windowscore.appswitcher.wintab", _userSettings.WindowsCore.AppSwitcher.WinTab},
                {"windowscore.snapassist", _userSettings.WindowsCore.SnapAssist},
                {"windowscore.appswitcher", _userSettings.WindowsCore.AppSwitcher},
                {"windowscore.notificationdismiss", _userSettings.WindowsCore.ActionCenter.NotificationDismiss},
                {"securityandprivacy.autolock", _userSettings.Security.LockWindows},
                {"securityandprivacy.blurscreen", _userSettings.Security.BlurScreen},
                {"securityandprivacy.blurscreen.faceid", _userSettings.Security.BlurScreen.FaceId},
                {"securityandprivacy.blurscreen.highprivacy", _userSettings.Security.BlurScreen.HighPrivacyMode},
                {"securityandprivacy.blurscreen.highprivacy.hashighestprivacy",_userSettings.Security.BlurScreen.HighPrivacyMode.HasHighestPrivacyMode},
                {"securityandprivacy.peeker", _userSettings.Security.Peeker},
                {"securityandprivacy.peekermap", _userSettings.Security.PeekerMap},
                {"securityandprivacy.windowshello", _userSettings.Security.WindowsHello},
                {"keyboardlight.lightupkeyboard", _userSettings.KeyboardLightEffect.Keyboard},
                {"keyboardlight.turnofflights", _userSettings.Moonshot.Logo},
                {"screentime.distancetoscreen", _userSettings.Screentime.DistanceToScreen},
                {"screentime.movement", _userSettings.Screentime.Movement},
                {"screentime.screenbreaks", _userSettings.Screentime.ScreenBreaks},
                {"pointer.windowlooktomove", _userSettings.Pointers.WindowsLookToMove},
                {"attentionmodule.feature.placeholder", _userSettings.Pointers.AttentionModule}
            };

            // Display configuration justifications come from enumerable constraints, unlike the
            // three tables below, so GetFailedCriteriaFor sends them through the other Map
            // overload. A duplicate key in any of these initialisers would make the constructor
            // throw.
            _displayConfigJustificationToFailedCriteriaMapping = new FailedCriteriaMapper<DisplayConfig>(new Dictionary<DisplayConfig, FailedCriteria>
            {
                {DisplayConfig.None, FailedCriteria.NONE},
                {DisplayConfig.DisplayNotSupported, FailedCriteria.INCORRECT_DISPLAY_SETUP},
                {DisplayConfig.DisplayNotSupportedMultiTePresetBundledHW, FailedCriteria.REQUIRE_MST_OR_DAISYCHAIN},
                {DisplayConfig.DisplayNotSupportedNonMultiTePresetBundledHW, FailedCriteria.USING_MST_BUNDLED_HW},
                {DisplayConfig.DisplayNotSupportedMultiTePresetBuilderHW, FailedCriteria.REQUIRE_MST_OR_DAISYCHAIN_BUILDER_HW},
                {DisplayConfig.DisplayNotSupportedNonMultiTePresetBuilderHW, FailedCriteria.INCORRECT_BUILDER_DISPLAY_SETUP},
                {DisplayConfig.AllDisplayNotSupportedEncounter, FailedCriteria.ENCOUNTER_DISPLAY_NOT_SUPPORTED}
            });

            _synapticsJustificationToFailedCriteriaMapping = new FailedCriteriaMapper<SynapticsTouchpadDriverError>(new Dictionary<SynapticsTouchpadDriverError, FailedCriteria>
            {
                {SynapticsTouchpadDriverError.TouchpadDriverNone, FailedCriteria.NONE},
                {SynapticsTouchpadDriverError.TouchpadDriverMsPrecision, FailedCriteria.NEED_UPDATE_SYNAPTICS_DRIVER},
                {SynapticsTouchpadDriverError.TouchpadDriverOthers, FailedCriteria.NEED_INSTALL_SYNAPTICS_DRIVER}
            });

            // Only MonitorNotFound contributes a criterion other than NONE; a status absent from
            // the table is skipped.
            _trackedMonitorJustificationFailedCriteriaMapping = new FailedCriteriaMapper<TrackedMonitorStatus>(new Dictionary<TrackedMonitorStatus, FailedCriteria>
            {
                {TrackedMonitorStatus.MonitorNotFound, FailedCriteria.MONITOR_NOT_FOUND},
                {TrackedMonitorStatus.Ok, FailedCriteria.NONE}
            });

            // As with the monitor table, only the unsupported version adds a criterion.
            _windowsVersionSupportedFailedCriteriaMapping = new FailedCriteriaMapper<WindowsVersionSupportedStatus>(new Dictionary<WindowsVersionSupportedStatus, FailedCriteria>
            {
                {WindowsVersionSupportedStatus.VersionNotSupported, FailedCriteria.BUILD_VERSION_TOO_LOW},
                {WindowsVersionSupportedStatus.Ok, FailedCriteria.NONE}
            });
        }

        /// <summary>
        /// Returns false, leaving UNKNOWN and NONE in the outputs, when the key is unknown or the
        /// controller has no level for the settings type; otherwise it returns true. For example,
        /// "power.dimscreen" resolves to Presence.DimScreen, and if the controller reports Warning
        /// for that object's type, the result is LIMITED plus the criteria gathered from that
        /// type's constraints.
        /// </summary>
        public bool TryGetAvailability(string key, out Availability availability, out FailedCriteria failedCriteria)
        {
            // Outputs are set first so each early return hands back defined values.
            availability = Availability.UNKNOWN;
            failedCriteria = FailedCriteria.NONE;

            if (!_keyToSettingsObjectMapping.ContainsKey(key))
            {
                this.LogWarning($"No feature or module for {key} found");
                return false ;
            }

            // The controller is keyed by settings type, not by key or instance.
            var settingsType = _keyToSettingsObjectMapping[key].GetType();

            var constraintLevel = _availabilityController.GetConstraintLevel(settingsType);
            if (!constraintLevel.HasValue)
            {
                this.LogWarning($"No constraint level found for feature or module for {key} found");
                return false;
            }

            // Incorrect is tested before Warning, so a level carrying both flags yields DISABLED
            // rather than LIMITED.
            if (constraintLevel.Value.HasFlag(ConstraintLevel.Incorrect))
            {
                availability = Availability.DISABLED;
                failedCriteria = GetFailedCriteriaFor(settingsType);

                return true;
            }

            if (constraintLevel.Value.HasFlag(ConstraintLevel.Warning))
            {
                availability = Availability.LIMITED;
                failedCriteria = GetFailedCriteriaFor(settingsType);

                return true;
            }

            // failedCriteria stays NONE here, and no constraints are inspected when neither flag
            // is set.
            availability = Availability.ENABLED;
            return true;
        }

        /// <summary>
        /// Starts from NONE and lets each of the four tables add its bits to the same accumulator
        /// in turn, so the result is the union of every criterion matched by any table.
        /// </summary>
        private FailedCriteria GetFailedCriteriaFor(Type type)
        {
            var flags = FailedCriteria.NONE;
            // Materialised once because the list is filtered four times below. Each OfType pass
            // keeps only constraints that implement one justifying interface with one specific
            // type argument, so a constraint of any other kind contributes nothing.
            var compiledConstraints = _availabilityController.ConstraintsFor(type).ToList();

            _displayConfigJustificationToFailedCriteriaMapping.Map(
                compiledConstraints.OfType<IJustifyingEnumerableConstraint<DisplayConfig>>(), ref flags);

            _synapticsJustificationToFailedCriteriaMapping.Map(
                compiledConstraints.OfType<IJustifyingConstraint<SynapticsTouchpadDriverError>>(), ref flags);

            _trackedMonitorJustificationFailedCriteriaMapping.Map(
                compiledConstraints.OfType<IJustifyingConstraint<TrackedMonitorStatus>>(), ref flags);

            _windowsVersionSupportedFailedCriteriaMapping.Map(
                compiledConstraints.OfType<IJustifyingConstraint<WindowsVersionSupportedStatus>>(), ref flags);

            return flags;
        }

        protected override void DisposeManagedResources()
        {
            // Without this the controller would keep a reference to the wrapper and keep raising
            // AvailabilityChanged after disposal.
            _availabilityController.ConstraintChanged -= AvailabilityControllerOnConstraintChanged;
            base.DisposeManagedResources();
        }

        private void AvailabilityControllerOnConstraintChanged(object sender, ConstraintChangedEventArgs constraintChangedEventArgs)
        {
            // The controller's event arguments are dropped; with no subscribers the
            // null-conditional call does nothing.
            AvailabilityChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Holds one justification-to-criterion table and folds the justifications of a set of
        /// constraints into a flags value owned by the caller, passed by ref so several mappers can
        /// add to it.
        /// </summary>
        private class FailedCriteriaMapper<TJustification>
        {
            private readonly IDictionary<TJustification, FailedCriteria> _mapper;

            public FailedCriteriaMapper(IDictionary<TJustification, FailedCriteria> mapper)
            {
                _mapper = mapper;
            }

            /// <summary>
            /// Overload for the enumerable constraint interface. Each justification returned by
            /// GetJustifications is looked up, and every match is OR-ed into flags, so a repeated
            /// justification has no further effect.
            /// </summary>
            public void Map(IEnumerable<IJustifyingEnumerableConstraint<TJustification>> constraints, ref FailedCriteria flags)
            {
                var justifications = constraints.GetJustifications();
                foreach (var justification in justifications)
                {
                    if (_mapper.TryGetValue(justification, out var result))
                    {
                        flags |= result;
                    }
                }
            }

            /// <summary>
            /// Same folding as above for the single-justification constraint interface; a separate
            /// overload is needed because the parameter's element type differs.
            /// </summary>
            public void Map(IEnumerable<IJustifyingConstraint<TJustification>> constraints, ref FailedCriteria flags)
            {
                var justifications = constraints.GetJustifications();
                foreach (var justification in justifications)
                {
                    if (_mapper.TryGetValue(justification, out var result))
                    {
                        flags |= result;
                    }
                }
            }
        }
    }
}
