/*
 * Exposes the maps options of the WindowsCore settings group as typed properties. Each getter
 * pulls the stored text for its path from UserSettings and converts it to bool, int or double.
 * Each setter writes the value back as invariant-culture text. No property raises a change
 * notification and nothing is cached, so each read reflects the store at that moment.
 */
using System.Globalization;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public class MapsSettings : PropertyChangedBase
    {
        /// <summary>
        /// Holds no values itself; all properties pass through to this store.
        /// </summary>
        private readonly UserSettings _userSettings;
        public MapsSettings(UserSettings userSettings)
        {
            _userSettings = userSettings;
        }

        [Setting("True")]
        public bool MapsFeatureEnabled
        {
            // Convert.ToBoolean accepts "True" or "False" in any letter case and returns false for
            // null. It throws FormatException on any other text, unlike a TryParse-based read.
            get { return System.Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.WindowsCore.MapsSettings.MapsFeatureEnabled)); }
            set { _userSettings.SetSetting<bool>(x => x.WindowsCore.MapsSettings.MapsFeatureEnabled, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("300")]
        public int MapsStartPanDelayMs
        {
            // Plain digit text such as "300" parses to 300; text with a decimal point, like
            // "300.5", throws FormatException.
            get { return int.Parse(_userSettings.GetSetting<int>(x => x.WindowsCore.MapsSettings.MapsStartPanDelayMs)); }
            set { _userSettings.SetSetting<int>(x => x.WindowsCore.MapsSettings.MapsStartPanDelayMs, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("500")]
        public int MapsStopPanDelayMs
        {
            get { return int.Parse(_userSettings.GetSetting<int>(x => x.WindowsCore.MapsSettings.MapsStopPanDelayMs)); }
            set { _userSettings.SetSetting<int>(x => x.WindowsCore.MapsSettings.MapsStopPanDelayMs, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("15")]
        public double TouchZoomInDelta
        {
            // Invariant parsing reads "0.033" as 0.033 even on locales that use a comma as decimal
            // separator, which matches the setter's invariant output.
            get { return double.Parse(_userSettings.GetSetting<double>(x => x.WindowsCore.MapsSettings.TouchZoomInDelta), CultureInfo.InvariantCulture); }
            set { _userSettings.SetSetting<double>(x => x.WindowsCore.MapsSettings.TouchZoomInDelta, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("0.033")]
        public double TouchZoomOutDelta
        {
            get { return double.Parse(_userSettings.GetSetting<double>(x => x.WindowsCore.MapsSettings.TouchZoomOutDelta), CultureInfo.InvariantCulture); }
            set { _userSettings.SetSetting<double>(x => x.WindowsCore.MapsSettings.TouchZoomOutDelta, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("0.2")]
        public double MouseZoomInDelta
        {
            get { return double.Parse(_userSettings.GetSetting<double>(x => x.WindowsCore.MapsSettings.MouseZoomInDelta), CultureInfo.InvariantCulture); }
            set { _userSettings.SetSetting<double>(x => x.WindowsCore.MapsSettings.MouseZoomInDelta, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("-0.2")]
        public double MouseZoomOutDelta
        {
            // Unlike the two touch deltas, the mouse defaults are signed: "0.2" for zoom in and
            // "-0.2" for zoom out. Values are returned as parsed, with no clamping or sign check
            // here.
            get { return double.Parse(_userSettings.GetSetting<double>(x => x.WindowsCore.MapsSettings.MouseZoomOutDelta), CultureInfo.InvariantCulture); }
            set { _userSettings.SetSetting<double>(x => x.WindowsCore.MapsSettings.MouseZoomOutDelta, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("False")]
        public bool ContiniousPanEnabled
        {
            // Read with Convert.ToBoolean like MapsFeatureEnabled, so a stored "false" and "FALSE"
            // both give false.
            get { return System.Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.WindowsCore.MapsSettings.ContiniousPanEnabled)); }
            set { _userSettings.SetSetting<bool>(x => x.WindowsCore.MapsSettings.ContiniousPanEnabled, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("1.35")]
        public double MoveToCenterAmount
        {
            // No range check: whatever double is stored, such as the default 1.35, is returned
            // unchanged.
            get { return double.Parse(_userSettings.GetSetting<double>(x => x.WindowsCore.MapsSettings.MoveToCenterAmount), CultureInfo.InvariantCulture); }
            set { _userSettings.SetSetting<double>(x => x.WindowsCore.MapsSettings.MoveToCenterAmount, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("20")]
        public int AnimationSteps
        {
            // Parsed like the other integers; a stored value above int.MaxValue, such as
            // "3000000000", throws OverflowException.
            get { return int.Parse(_userSettings.GetSetting<int>(x => x.WindowsCore.MapsSettings.AnimationSteps)); }
            set { _userSettings.SetSetting<int>(x => x.WindowsCore.MapsSettings.AnimationSteps, value.ToString(CultureInfo.InvariantCulture)); }
        }
    }
}
