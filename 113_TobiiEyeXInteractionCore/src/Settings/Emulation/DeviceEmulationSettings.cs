/*
 * Declares emulated device and tracker values, each kept as a string through GetPropertyValue and
 * SetPropertyValue and exposed as a nullable value. Every getter parses the stored text and
 * returns null when parsing fails, so a blank entry reads as no value. Every setter writes
 * value.ToString(). Most settings come in pairs, HasCapabilityX and CapabilityXEnabled, and the
 * code stores and reads the two halves of a pair independently.
 */
using System;
using Tobii.Interaction.Framework;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Tech.NETCommon.TrackingDevice.API.FaceId;

namespace Tobii.EyeX.Interaction.Foundation.Settings.Emulation
{
    public class DeviceEmulationSettings : SettingsBase
    {
        /// <summary>
        /// Passes the root on to SettingsBase. EmulationSettings gives this same root to each of
        /// its sibling sections.
        /// </summary>
        public DeviceEmulationSettings(SettingsRoot settingsRoot) : base(settingsRoot) { }
        /// <summary>
        /// Passes a null root to SettingsBase instead of a real one.
        /// </summary>
        public DeviceEmulationSettings() : base(null) { }

        [EmulatedSetting("")]
        public virtual bool? HasCapabilityGaze
        {
            get
            {
                bool b;
                // bool.TryParse ignores letter case and surrounding whitespace, so "  TRUE " gives
                // true, while "1", "yes" or an empty string give null.
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            // A null value is written as an empty string, because ToString on a nullable without a
            // value returns one. The getter then reads it back as null.
            set { SetPropertyValue(value.ToString()); }
        }

        /// <summary>
        /// Stored apart from HasCapabilityGaze. Nothing here makes the enabled flag depend on the
        /// capability flag.
        /// </summary>
        [EmulatedSetting("")]
        public virtual bool? CapabilityGazeEnabled
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }

        [EmulatedSetting("")]
        public virtual bool? HasCapabilityUserPresence
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }

        [EmulatedSetting("")]
        public virtual bool? CapabilityUserPresenceEnabled
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }

        /// <summary>
        /// Presence is a separate entry from UserPresence above, with its own pair of flags.
        /// </summary>
        [EmulatedSetting("")]
        public virtual bool? HasCapabilityPresence
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }

        [EmulatedSetting("")]
        public virtual bool? CapabilityPresenceEnabled
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }

        [EmulatedSetting("")]
        public virtual bool? HasCapabilityFaceId
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }

        [EmulatedSetting("")]
        public virtual bool? CapabilityFaceIdEnabled
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }

        /// <summary>
        /// The low-frequency head position flag, the low-frequency head rotation flag and the plain
        /// head position flag are three separate entries. Each has its Enabled counterpart further
        /// down.
        /// </summary>
        [EmulatedSetting("")]
        public virtual bool? HasCapabilityLowFrequencyHeadPosition
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }

        [EmulatedSetting("")]
        public virtual bool? HasCapabilityLowFrequencyHeadRotation
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }

        [EmulatedSetting("")]
        public virtual bool? HasCapabilityHeadPosition
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }

        [EmulatedSetting("")]
        public virtual bool? CapabilityLowFrequencyHeadPositionEnabled
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }

        [EmulatedSetting("")]
        public virtual bool? CapabilityLowFrequencyHeadRotationEnabled
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }

        [EmulatedSetting("")]
        public virtual bool? CapabilityHeadPositionEnabled
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }

        /// <summary>
        /// Enum-typed, unlike the boolean flags around it, but it follows the same parse-or-null
        /// pattern.
        /// </summary>
        [EmulatedSetting("")]
        public virtual EyeTrackingDeviceStatus? TrackingStatus
        {
            get
            {
                EyeTrackingDeviceStatus b;
                // Enum.TryParse accepts a member name, matched case-sensitively, or a number. A
                // number such as "42" parses even when no member has that value, so the result can
                // be an undefined enum value.
                return Enum.TryParse(GetPropertyValue(), out b) ? (EyeTrackingDeviceStatus?)b : null;
            }
            // Stores the member name, which the getter parses back to the same member. A null
            // value becomes an empty string and reads back as null.
            set { SetPropertyValue(value.ToString()); }
        }

        [EmulatedSetting("")]
        public virtual FaceIdStatus? FaceIdStatus
        {
            get
            {
                FaceIdStatus faceIdState;
                // Parses the same way as TrackingStatus. The property shares its name with the
                // FaceIdStatus type, and in this declaration the name refers to the enum type.
                return Enum.TryParse(GetPropertyValue(), out faceIdState) ? (FaceIdStatus?)faceIdState : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }
        [EmulatedSetting("")]
        public virtual bool? IsEyeTrackerEnabled
        {
            // Written on one line, but it returns the same results as the other boolean getters.
            get { bool b; if (bool.TryParse(GetPropertyValue(), out b)) return b; return null; }
            set { SetPropertyValue(value.ToString()); }
        }

        /// <summary>
        /// PowerSaveIsEnabled and WakeOnGazeIsEnabled have no HasCapability counterpart.
        /// </summary>
        [EmulatedSetting("")]
        public virtual bool? PowerSaveIsEnabled
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }

        [EmulatedSetting("")]
        public virtual bool? WakeOnGazeIsEnabled
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }
        /// <summary>
        /// The HasCapability and CapabilityEnabled pairs resume here and run to the end of the
        /// class.
        /// </summary>
        [EmulatedSetting("")]
        public virtual bool? HasCapabilityMultipleFaces
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }

        [EmulatedSetting("")]
        public virtual bool? CapabilityMultipleFacesEnabled
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }

        [EmulatedSetting("")]
        public virtual bool? HasCapabilityAmbientLightLevel
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }

        [EmulatedSetting("")]
        public virtual bool? CapabilityAmbientLightLevelEnabled
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }

        [EmulatedSetting("")]
        public virtual bool? HasCapabilitySecondaryCameraImage
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }

        [EmulatedSetting("")]
        public virtual bool? CapabilitySecondaryCameraImageEnabled
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }

        [EmulatedSetting("")]
        public virtual bool? HasCapabilityFacialLandmarks
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }

        [EmulatedSetting("")]
        public virtual bool? CapabilityFacialLandmarksEnabled
        {
            get
            {
                bool b;
                // Returns null for a blank or non-boolean entry, like every other flag in this
                // class.
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }
    }
}
