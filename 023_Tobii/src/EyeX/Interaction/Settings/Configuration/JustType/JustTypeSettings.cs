/*
 * Defines the visualization choices and the JustType module settings. The module's getters look up
 * stored strings by property name and parse them on each access, so a bad stored value fails when
 * it is read rather than when it is loaded. Class attributes attach availability constraints on
 * Windows version, gaze capability, device status, license and display rotation. The constructor
 * builds the nested edge settings from the same settings root, so both objects read from one
 * store.
 */
using System;

using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.JustType
{
    /// <summary>
    /// Member names must match the stored text exactly, because the edge settings read this enum
    /// with a case-sensitive Enum.Parse.
    /// </summary>
    public enum VisualizationType
    {
        Rectangle, 
        Underline,
        Cursor,
        TextHighlight,
    }

    [WindowsVersionConstraint(WindowsMinVersion = WindowsVersionEnum.Windows10)]
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.Gaze)]
    [TrackingDeviceStatusConstraint(RequiredDeviceStatus = DeviceStatus.Tracking)]
    [LicenseConstraint(LicenseGuid = "b275c86f-1886-424b-a04e-ba0fb5bf1b89", TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.NotAvailable)]
    [DisplayRotationConstraint(TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.Disabled)]
    public class JustTypeSettings : SettingsBase, IModuleSettings
    {
        public JustTypeSettings(SettingsRoot settingsRoot) : base(settingsRoot)
        {
            Edge = new JustTypeEdgeSettings(settingsRoot);
        }

        /// <summary>
        /// The setter is private and the constructor assigns it once, so Edge is never null after
        /// construction.
        /// </summary>
        public JustTypeEdgeSettings Edge { get; private set; }

        [Setting("False")]
        public bool Enabled
        {
            get
            {
                return Convert.ToBoolean(GetPropertyValue("Enabled"));
            }

            set
            {
                // bool.ToString writes "True" or "False", which the getter's Convert.ToBoolean
                // reads back, so writing false and reading it again returns false.
                SetPropertyValue(value.ToString(), "Enabled");
            }
        }
		
        [Setting("300")]
        public Int32 FadeOutAnimationMs
        {
            get
            {
                // Int32.Parse throws FormatException on text such as "300ms" and OverflowException
                // above 2147483647; the same holds for every integer getter below.
                return Int32.Parse(GetPropertyValue("FadeOutAnimationMs"));
            }
        }

        [Setting("100")]
        public Int32 FocusTimeMs
        {
            get
            {
                return Int32.Parse(GetPropertyValue("FocusTimeMs"));
            }
        }

        [Setting("300")]
        public Int32 LostFocusTimeMs
        {
            get
            {
                return Int32.Parse(GetPropertyValue("LostFocusTimeMs"));
            }
        }

        [Setting("1000")]
        public Int32 NoTriggerDelayAfterTypingMs
        {
            get
            {
                return Int32.Parse(GetPropertyValue("NoTriggerDelayAfterTypingMs"));
            }
        }

        [Setting("7000")]
        public Int32 GazeAwayTimeoutMs
        {
            get
            {
                return Int32.Parse(GetPropertyValue("GazeAwayTimeoutMs"));
            }
        }

        [Setting("100")]
        public Int32 DoNotShowIfFocusNearPx
        {
            get
            {
                return Int32.Parse(GetPropertyValue("DoNotShowIfFocusNearPx"));
            }
        }

        [Setting("100")]
        public Int32 SafeZoneInteractorInflateSizePx
        {
            get
            {
                return Int32.Parse(GetPropertyValue("SafeZoneInteractorInflateSizePx"));
            }
        }
    }
}
