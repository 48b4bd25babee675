/*
 * Exposes the small-item-click tuning values as typed properties over string entries held in an
 * IUserSettings store, selected by lambda paths under SmallItemClick. Each getter reads the stored
 * text and parses it on every access, and each setter formats the value with the invariant culture
 * and writes it back, so no value is cached here. A store-wide SettingsUpdated event makes the
 * instance raise change notification for all its properties. The Exponential* setters also raise a
 * notification for their own property right after writing.
 */
using System;
using System.Globalization;
using System.Windows;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    /// <summary>
    /// Each property is only a typed view over one store entry. A read that follows any write, here
    /// or elsewhere, sees the store's current text rather than a copy kept by this object.
    /// </summary>
    public class SmallItemClickSettings : PropertyChangedBase, ISmallItemClickSettings
    {
        /// <summary>
        /// The single store every property reads and writes. Each property names its entry through
        /// the path x =&gt; x.SmallItemClick.Name, so the store decides where the text lives.
        /// </summary>
        private readonly IUserSettings _settings;

        public SmallItemClickSettings(IUserSettings settings)
        {
            _settings = settings;
            // Refresh from Caliburn.Micro's PropertyChangedBase notifies that all properties
            // changed. Because the getters read the store each time, a bound view that re-reads
            // after this picks up the updated values.
            _settings.SettingsUpdated += (sender, args) => Refresh();
        }
        /// <summary>
        /// The attribute text uses the same format the getter parses. For example, "85,65" passed
        /// to Size.Parse gives Width 85 and Height 65.
        /// </summary>
        [Setting("85,65")]
        public Size PfSizeMm
        {
            get
            {
                // Size.Parse reads the text with invariant-culture rules and throws on malformed
                // text. It also rejects negative parts, because a Size cannot hold a negative
                // width or height.
                return Size.Parse(_settings.GetSetting(x => x.SmallItemClick.PfSizeMm));
            }
            set
            {
                // Formatting with the invariant culture writes "85,65" with a dot for any
                // decimals. That is the layout Size.Parse expects. A culture that uses a comma as
                // its decimal mark would change the separators, and the text could then fail to
                // parse back.
                _settings.SetSetting(x => x.SmallItemClick.PfSizeMm, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        [Setting("50,35")]
        public Size MissActivationVicinitySizeMm
        {
            get
            {
                return Size.Parse(_settings.GetSetting(x => x.SmallItemClick.MissActivationVicinitySizeMm));
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.MissActivationVicinitySizeMm, value.ToString(CultureInfo.InvariantCulture));
            }
        }
        [Setting("30,25")]
        public Size VicinitySizeMm
        {
            get
            {
                return Size.Parse(_settings.GetSetting(x => x.SmallItemClick.VicinitySizeMm));
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.VicinitySizeMm, value.ToString(CultureInfo.InvariantCulture));
            }
        }
        /// <summary>
        /// The two parts here are fractions rather than millimetres, as in 0.65 and 0.5. Their dot
        /// decimals only survive the round trip because both directions use invariant rules.
        /// </summary>
        [Setting("0.65,0.5")]
        public Size MaxZoomWindowSizeScreenPercentage
        {
            get
            {
                return Size.Parse(_settings.GetSetting(x => x.SmallItemClick.MaxZoomWindowSizeScreenPercentage));
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.MaxZoomWindowSizeScreenPercentage, value.ToString(CultureInfo.InvariantCulture));
            }
        }
        [Setting("260,140")]
        public Size MaxZoomWindowSizeMm
        {
            get
            {
                return Size.Parse(_settings.GetSetting(x => x.SmallItemClick.MaxZoomWindowSizeMm));
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.MaxZoomWindowSizeMm, value.ToString(CultureInfo.InvariantCulture));
            }
        }
        [Setting("30,24")]
        public Size DesiredXyccDistanceMm
        {
            get
            {
                return Size.Parse(_settings.GetSetting(x => x.SmallItemClick.DesiredXyccDistanceMm));
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.DesiredXyccDistanceMm, value.ToString(CultureInfo.InvariantCulture));
            }
        }
        [Setting("35,25")]
        public Size DesiredInflationInteractorSizeMm
        {
            get
            {
                return Size.Parse(_settings.GetSetting(x => x.SmallItemClick.DesiredInflationInteractorSizeMm));
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.DesiredInflationInteractorSizeMm, value.ToString(CultureInfo.InvariantCulture));
            }
        }
        /// <summary>
        /// The text must be a whole number, such as "32". Text like "32.5" makes Int32.Parse throw
        /// when the property is read.
        /// </summary>
        [Setting("32")]
        public int LookOutsideToCloseMs
        {
            get
            {
                // The invariant culture fixes the digit and sign rules, so the same stored text
                // gives the same value on every machine.
                return Int32.Parse(_settings.GetSetting(x => x.SmallItemClick.LookOutsideToCloseMs), CultureInfo.InvariantCulture);
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.LookOutsideToCloseMs, value.ToString(CultureInfo.InvariantCulture));
            }
        }
        /// <summary>
        /// Double.Parse with the invariant culture reads "25" as 25.0 and "1.75" as 1.75, whatever
        /// the machine's culture is.
        /// </summary>
        [Setting("25")]
        public double LookOutsideToCloseExtraMarginMm
        {
            get
            {
                return Double.Parse(_settings.GetSetting(x => x.SmallItemClick.LookOutsideToCloseExtraMarginMm), CultureInfo.InvariantCulture);
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.LookOutsideToCloseExtraMarginMm, value.ToString(CultureInfo.InvariantCulture));
            }
        }
        [Setting("1.75")]
        public double ZoomFactorMinimumRegular
        {
            get
            {
                return Double.Parse(_settings.GetSetting(x => x.SmallItemClick.ZoomFactorMinimumRegular), CultureInfo.InvariantCulture);
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.ZoomFactorMinimumRegular, value.ToString(CultureInfo.InvariantCulture));
            }
        }
        [Setting("1.3")]
        public double ZoomFactorMinimum
        {
            get
            {
                return Double.Parse(_settings.GetSetting(x => x.SmallItemClick.ZoomFactorMinimum), CultureInfo.InvariantCulture);
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.ZoomFactorMinimum, value.ToString(CultureInfo.InvariantCulture));
            }
        }
        [Setting("4.2")]
        public double ZoomFactorMaximum
        {
            get
            {
                return Double.Parse(_settings.GetSetting(x => x.SmallItemClick.ZoomFactorMaximum), CultureInfo.InvariantCulture);
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.ZoomFactorMaximum, value.ToString(CultureInfo.InvariantCulture));
            }
        }
        [Setting("2.0")]
        public double ZoomFactorAnalogOnly
        {
            get
            {
                return Double.Parse(_settings.GetSetting(x => x.SmallItemClick.ZoomFactorAnalogOnly), CultureInfo.InvariantCulture);
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.ZoomFactorAnalogOnly, value.ToString(CultureInfo.InvariantCulture));
            }
        }
        [Setting("0.5")]
        public double MaxRegionSurfaceSide
        {
            get
            {
                return Double.Parse(_settings.GetSetting(x => x.SmallItemClick.MaxRegionSurfaceSide), CultureInfo.InvariantCulture);
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.MaxRegionSurfaceSide, value.ToString(CultureInfo.InvariantCulture));
            }
        }
        [Setting("23")]
        public double LengthThresholdForMinimumZoomFactorMm
        {
            get
            {
                return Double.Parse(_settings.GetSetting(x => x.SmallItemClick.LengthThresholdForMinimumZoomFactorMm), CultureInfo.InvariantCulture);
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.LengthThresholdForMinimumZoomFactorMm, value.ToString(CultureInfo.InvariantCulture));
            }
        }
        /// <summary>
        /// Boolean.Parse ignores case, so "false" here and "False" further down both parse. The
        /// setter writes "True" or "False".
        /// </summary>
        [Setting("false")]
        public bool DrawDiagnostics
        {
            get
            {
                return Boolean.Parse(_settings.GetSetting(x => x.SmallItemClick.DrawDiagnostics));
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.DrawDiagnostics, value.ToString(CultureInfo.InvariantCulture));
            }
        }
        [Setting("true")]
        public bool InflateInteractorsInZoom
        {
            get
            {
                return Boolean.Parse(_settings.GetSetting(x => x.SmallItemClick.InflateInteractorsInZoom));
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.InflateInteractorsInZoom, value.ToString(CultureInfo.InvariantCulture));
            }
        }
        /// <summary>
        /// From here down, each setter raises a change notification for its own property after
        /// writing. A bound view therefore re-reads the value as soon as it is set through this
        /// object.
        /// </summary>
        [Setting("0.085,0.4")]
        public Size ExponentialStartMinAndMax
        {
            get
            {
                // The Size packs two unrelated numbers. The first stored part becomes Width and
                // the second becomes Height, so "0.085,0.4" reads as Width 0.085 and Height 0.4.
                return Size.Parse(_settings.GetSetting(x => x.SmallItemClick.ExponentialStartMinAndMax));
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.ExponentialStartMinAndMax, value.ToString(CultureInfo.InvariantCulture));
                // The notification comes after SetSetting. A handler that reads the property in
                // response then sees the new text rather than the old one.
                NotifyOfPropertyChange("ExponentialStartMinAndMax");
            }
        }
        [Setting("45")]
        public double ExponentialStartCutOfDistanceInPixels
        {
            get
            {
                return Convert.ToDouble(_settings.GetSetting(x => x.SmallItemClick.ExponentialStartCutOfDistanceInPixels), CultureInfo.InvariantCulture);
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.ExponentialStartCutOfDistanceInPixels, value.ToString(CultureInfo.InvariantCulture));
                NotifyOfPropertyChange("ExponentialStartCutOfDistanceInPixels");
            }
        }
        [Setting("0.8")]
        public double ExponentialStartDegradingDistanceInProcent
        {
            get
            {
                // Read like the cut-off distance above: the text "0.8" parses invariantly to 0.8,
                // and null gives 0.
                return Convert.ToDouble(_settings.GetSetting(x => x.SmallItemClick.ExponentialStartDegradingDistanceInProcent), CultureInfo.InvariantCulture);
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.ExponentialStartDegradingDistanceInProcent, value.ToString(CultureInfo.InvariantCulture));
                NotifyOfPropertyChange("ExponentialStartDegradingDistanceInProcent");
            }
        }
        [Setting("0.25,0.21")]
        public Size ExponentialStartIncrementalAndDegradingSpeedInProcent
        {
            get
            {
                // Packed like the other Size pairs: "0.25,0.21" gives Width 0.25 and Height 0.21.
                return Size.Parse(_settings.GetSetting(x => x.SmallItemClick.ExponentialStartIncrementalAndDegradingSpeedInProcent));
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.ExponentialStartIncrementalAndDegradingSpeedInProcent, value.ToString(CultureInfo.InvariantCulture));
                NotifyOfPropertyChange("ExponentialStartIncrementalAndDegradingSpeedInProcent");
            }
        }
        [Setting("0.08,0.4")]
        public Size ExponentialZoomedMinAndMax
        {
            get
            {
                return Size.Parse(_settings.GetSetting(x => x.SmallItemClick.ExponentialZoomedMinAndMax));
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.ExponentialZoomedMinAndMax, value.ToString(CultureInfo.InvariantCulture));
                NotifyOfPropertyChange("ExponentialZoomedMinAndMax");
            }
        }
        [Setting("54")]
        public double ExponentialZoomedCutOfDistanceInPixels
        {
            get
            {
                // Same read path as the Start cut-off distance, with its own store entry: "54"
                // gives 54.0.
                return Convert.ToDouble(_settings.GetSetting(x => x.SmallItemClick.ExponentialZoomedCutOfDistanceInPixels), CultureInfo.InvariantCulture);
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.ExponentialZoomedCutOfDistanceInPixels, value.ToString(CultureInfo.InvariantCulture));
                NotifyOfPropertyChange("ExponentialZoomedCutOfDistanceInPixels");
            }
        }
        [Setting("0.9")]
        public double ExponentialZoomedDegradingDistanceInProcent
        {
            get
            {
                return Convert.ToDouble(_settings.GetSetting(x => x.SmallItemClick.ExponentialZoomedDegradingDistanceInProcent), CultureInfo.InvariantCulture);
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.ExponentialZoomedDegradingDistanceInProcent, value.ToString(CultureInfo.InvariantCulture));
                NotifyOfPropertyChange("ExponentialZoomedDegradingDistanceInProcent");
            }
        }
        [Setting("0.2,0.9")]
        public Size ExponentialZoomedIncrementalAndDegradingSpeedInProcent
        {
            get
            {
                // "0.2,0.9" gives Width 0.2 and Height 0.9.
                return Size.Parse(_settings.GetSetting(x => x.SmallItemClick.ExponentialZoomedIncrementalAndDegradingSpeedInProcent));
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.ExponentialZoomedIncrementalAndDegradingSpeedInProcent, value.ToString(CultureInfo.InvariantCulture));
                NotifyOfPropertyChange("ExponentialZoomedIncrementalAndDegradingSpeedInProcent");
            }
        }
        [Setting("15,15")]
        public Size ZoomedWindowPaddingSizeInPixels
        {
            get
            {
                // This pair has no Exponential prefix, so like the earlier properties its setter
                // raises no notification of its own.
                return Size.Parse(_settings.GetSetting(x => x.SmallItemClick.ZoomedWindowPaddingSizeInPixels));
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.ZoomedWindowPaddingSizeInPixels, value.ToString(CultureInfo.InvariantCulture));
            }
        }
        [Setting("2.5,4")]
        public Size HeadAdjustmentMultiplierInProcent
        {
            get
            {
                return Size.Parse(_settings.GetSetting(x => x.SmallItemClick.HeadAdjustmentMultiplierInProcent));
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.HeadAdjustmentMultiplierInProcent, value.ToString(CultureInfo.InvariantCulture));
            }
        }
        /// <summary>
        /// The capitalised "False" parses the same as the lowercase "false" above.
        /// </summary>
        [Setting("False")]
        public bool AutoHighlightLargeInteractors
        {
            get
            {
                return Boolean.Parse(_settings.GetSetting(x => x.SmallItemClick.AutoHighlightLargeInteractors));
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.AutoHighlightLargeInteractors, value.ToString(CultureInfo.InvariantCulture));
            }
        }
        [Setting("10")]
        public double OccluderWindowInflationSizeMm
        {
            get
            {
                // Read with the same invariant Double.Parse as the other double values: "10" gives
                // 10.0.
                return Double.Parse(_settings.GetSetting(x => x.SmallItemClick.OccluderWindowInflationSizeMm), CultureInfo.InvariantCulture);
            }
            set
            {
                _settings.SetSetting(x => x.SmallItemClick.OccluderWindowInflationSizeMm, value.ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}
