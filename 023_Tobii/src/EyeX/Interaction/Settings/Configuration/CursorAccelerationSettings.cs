/*
 * Groups the cursor acceleration options over one UserSettings store and builds the four nested
 * option objects on that same store. All values live as strings and are parsed on each read with
 * the invariant culture, so a stored "0.8" reads as 0.8 whatever the machine's locale. When the
 * store reports an update, Refresh raises a change notification for this object so bound views
 * re-read it. Only a few properties have setters; the rest change solely through the store.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public class CursorAccelerationSettings : Caliburn.Micro.PropertyChangedBase
    {
        private readonly UserSettings _userSettings;

        public CursorAccelerationSettings(UserSettings userSettings)
        {
            _userSettings = userSettings;
            // Refresh comes from Caliburn.Micro and notifies all properties at once, which is how
            // the read-only properties below reach bound views after the store changes.
            _userSettings.SettingsUpdated += (sender, args) => Refresh();
            // Each nested object gets the same store, so their values and these are read from and
            // written to one place.
            TouchTeleport = new TouchTeleportSettings(userSettings);
            ButtonWarp = new ButtonWarpSettings(userSettings);
            MotionWarp = new MotionWarpSettings(userSettings);
            MouseClone = new MouseCloneSettings(userSettings);
        }

        public TouchTeleportSettings TouchTeleport { get; private set; }
        public ButtonWarpSettings ButtonWarp { get; private set; }

        public MotionWarpSettings MotionWarp { get; private set; }

        public MouseCloneSettings MouseClone { get; private set; }


        /// <summary>
        /// Stored and returned as raw text, with no path handling here.
        /// </summary>
        [Setting(@"c:\recording\")]
        public string SavePath { get { return _userSettings.GetSetting(x => x.CursorAcceleration.SavePath); } set { _userSettings.SetSetting(x => x.CursorAcceleration.SavePath, value); ; } }

        [Setting("700")]
        public int WheelTimeoutThreshold { get { return int.Parse(_userSettings.GetSetting(x => x.CursorAcceleration.WheelTimeoutThreshold), CultureInfo.InvariantCulture); } }

        [Setting("2000")]
        public int TimeUntilCursorConceal { get { return int.Parse(_userSettings.GetSetting(x => x.CursorAcceleration.TimeUntilCursorConceal), CultureInfo.InvariantCulture); } }

        [Setting("False")]
        public bool AccelerationEnabled
        {
            // Convert.ToBoolean returns false for a null string and throws on any text other than
            // True or False in some letter case.
            get { return Convert.ToBoolean(_userSettings.GetSetting(x => x.CursorAcceleration.AccelerationEnabled)); }
            set 
            {
                _userSettings.SetSetting(x => x.CursorAcceleration.AccelerationEnabled, value.ToString());
                // The lambda form takes the name from the expression, so it follows a rename; the
                // other setters pass literal names that must match their property names exactly.
                NotifyOfPropertyChange(() => AccelerationEnabled);
            }
        }

        [Setting("True")]
        public bool HideCursorWhenLookingAway
        {
            get { return Convert.ToBoolean(_userSettings.GetSetting(x => x.CursorAcceleration.HideCursorWhenLookingAway)); }
            set
            {
                _userSettings.SetSetting(x => x.CursorAcceleration.HideCursorWhenLookingAway, value.ToString());
                NotifyOfPropertyChange("HideCursorWhenLookingAway"); 
            }
        }

        [Setting("False")]
        public bool EnableRemoteConfig
        {
            // No setter: this value changes only through the store, and views learn of it through
            // the Refresh triggered by SettingsUpdated.
            get { return Convert.ToBoolean(_userSettings.GetSetting(x => x.CursorAcceleration.EnableRemoteConfig)); }
        }

        [Setting("False")]
        public bool EnableDebugOverlay
        {
            get { return Convert.ToBoolean(_userSettings.GetSetting(x => x.CursorAcceleration.EnableDebugOverlay)); }
        }

        [Setting("10")]
        public int MinScreenEdgeDistance { get { return int.Parse(_userSettings.GetSetting(x => x.CursorAcceleration.MinScreenEdgeDistance), CultureInfo.InvariantCulture); } }

        [Setting("250")]
        public int Omega2OuterMargin { get { return int.Parse(_userSettings.GetSetting(x => x.CursorAcceleration.Omega2OuterMargin), CultureInfo.InvariantCulture); } }

        [Setting("120")]
        public int Omega2InnerMargin { get { return int.Parse(_userSettings.GetSetting(x => x.CursorAcceleration.Omega2InnerMargin), CultureInfo.InvariantCulture); } }

        /// <summary>
        /// Parsed as double, unlike its integer neighbours, so text such as 40.5 is accepted here
        /// but would make int.Parse throw in the integer properties.
        /// </summary>
        [Setting("40")]
        public double AccelerationProximityRadius { get { return double.Parse(_userSettings.GetSetting(x => x.CursorAcceleration.AccelerationProximityRadius), CultureInfo.InvariantCulture); } }

        [Setting("3")]
        public int CloseProximityDeacceleration { get { return int.Parse(_userSettings.GetSetting(x => x.CursorAcceleration.CloseProximityDeacceleration), CultureInfo.InvariantCulture); } }

        [Setting("4")]
        public int NoProximityAcceleration { get { return int.Parse(_userSettings.GetSetting(x => x.CursorAcceleration.NoProximityAcceleration), CultureInfo.InvariantCulture); } }

        [Setting("True")]
        public bool OnlyAccelerateMouseTowardsGaze { get { return Convert.ToBoolean(_userSettings.GetSetting(x => x.CursorAcceleration.OnlyAccelerateMouseTowardsGaze)); } }

        /// <summary>
        /// Under a culture where the comma is the decimal separator, culture-sensitive parsing
        /// could misread 0.8; the invariant culture keeps it at 0.8.
        /// </summary>
        [Setting("0.8")]
        public double AccelerateTowardsGazeAngle { get { return double.Parse(_userSettings.GetSetting(x => x.CursorAcceleration.AccelerateTowardsGazeAngle), CultureInfo.InvariantCulture); } }

        [Setting("400")]
        public int DampeningProfileTakeoverTime { get { return int.Parse(_userSettings.GetSetting(x => x.CursorAcceleration.DampeningProfileTakeoverTime), CultureInfo.InvariantCulture); } }
    }
}
