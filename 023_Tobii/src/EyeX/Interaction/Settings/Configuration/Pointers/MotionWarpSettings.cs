/*
 * Holds motion warp tuning: an on switch, direction matching, two angles, an inactive zone size,
 * multi-screen and cursor options and an observation time. Values are kept as text through the
 * inherited GetPropertyValue and SetPropertyValue. Several properties have only getters, so this
 * class can read them but cannot write them. Numbers are parsed with invariant culture, except
 * PendingObservationTimeInMs, which calls Convert.ToInt32 without a provider.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Pointers
{
    public class MotionWarpSettings : SettingsBase , IFeatureSettings
    {
        public MotionWarpSettings(SettingsRoot settingsRoot) : base(settingsRoot)
        {
        }

        /// <summary>
        /// Within this class, only this property sets SecondaryKey on its Setting attribute.
        /// </summary>
        [Setting("False", SecondaryKey = "_mouse_motionwarp_enabled")]
        public bool Enabled
        {
            get { return System.Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(), "Enabled"); }
        }
     
        [Setting("True")]
        public bool WarpRequireMatchingDirectionalMouseMove
        {
            get { return System.Convert.ToBoolean(GetPropertyValue("WarpRequireMatchingDirectionalMouseMove")); }
            set { SetPropertyValue(value.ToString(), "WarpRequireMatchingDirectionalMouseMove"); }
        }

        [Setting("1.25")]
        public double RightDirectionAngle
        {
            // With invariant culture, "1.25" always reads as one and a quarter; a locale that uses
            // a comma as the decimal mark could read the dot differently.
            get { return Double.Parse(GetPropertyValue("RightDirectionAngle"), CultureInfo.InvariantCulture); }
        }

        [Setting("50")]
        public int SizeOfWarpInactiveZoneInMm
        {
            get { return System.Convert.ToInt32(GetPropertyValue("SizeOfWarpInactiveZoneInMm"), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "SizeOfWarpInactiveZoneInMm"); }
        }

        [Setting("True")]
        public bool EnableMultiScreenTeleport
        {
            // Convert resolves to System.Convert through the using System directive, the same type
            // that the other getters name in full.
            get { return Convert.ToBoolean(GetPropertyValue("EnableMultiScreenTeleport")); }
        }
        [Setting("True")]
        public bool OnlyWarpWhenCursorOnEyetrackedScreen
        {
            get { return Convert.ToBoolean(GetPropertyValue("OnlyWarpWhenCursorOnEyetrackedScreen")); }
        }

        [Setting("False")]
        public bool ShowCursorWhenLookingBack
        {
            get { return Convert.ToBoolean(GetPropertyValue("ShowCursorWhenLookingBack")); }
        }

        [Setting("100")]
        public int PendingObservationTimeInMs
        {
            // Without a provider, Convert.ToInt32 uses the current culture; plain digits such as
            // "100" parse the same in any culture.
            get { return Convert.ToInt32(GetPropertyValue("PendingObservationTimeInMs")); }
            set {SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "PendingObservationTimeInMs");}
        }


        [Setting("45")]
        public int AllowedDirectionalAngle
        {
            // 45 here is an integer, unlike RightDirectionAngle, which is parsed as a double.
            get { return Convert.ToInt32(GetPropertyValue("AllowedDirectionalAngle"), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "AllowedDirectionalAngle"); }
        }
    }
}
