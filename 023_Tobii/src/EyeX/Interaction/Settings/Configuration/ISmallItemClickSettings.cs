/*
 * Declares the small-item-click settings: sizes, zoom factors, timings and switches, each with the
 * default string that UserSettings returns when nothing is stored. Many members pack two numbers
 * into one System.Windows.Size, written in the attribute as "width,height", for example "95,70".
 */
namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    using System.Windows;
    using Framework;

    public interface ISmallItemClickSettings
    {
        [Setting("95,70")]
        Size PfSizeMm { get; set; }

        [Setting("50,35")]
        Size MissActivationVicinitySizeMm { get; set; }

        [Setting("50,35")]
        Size VicinitySizeMm { get; set; }

        /// <summary>
        /// Several Percentage and InProcent defaults are written as fractions below 1, such as 0.65
        /// here and 0.8 further down.
        /// </summary>
        [Setting("0.65,0.5")]
        Size MaxZoomWindowSizeScreenPercentage { get; set; }

        [Setting("260,140")]
        Size MaxZoomWindowSizeMm { get; set; }

        [Setting("30,24")]
        Size DesiredXyccDistanceMm { get; set; }

        [Setting("35,25")]
        Size DesiredInflationInteractorSizeMm { get; set; }

        [Setting("32")]
        int LookOutsideToCloseMs { get; set; }

        [Setting("25")]
        double LookOutsideToCloseExtraMarginMm { get; set; }

        /// <summary>
        /// With the defaults, ZoomFactorMinimum (1.2) is below ZoomFactorMinimumRegular (1.75), and
        /// both are below ZoomFactorMaximum (4.2).
        /// </summary>
        [Setting("1.75")]
        double ZoomFactorMinimumRegular { get; set; }

        [Setting("1.2")]
        double ZoomFactorMinimum { get; set; }

        [Setting("4.2")]
        double ZoomFactorMaximum { get; set; }

        [Setting("2.0")]
        double ZoomFactorAnalogOnly { get; set; }

        [Setting("0.5")]
        double MaxRegionSurfaceSide { get; set; }

        [Setting("23")]
        double LengthThresholdForMinimumZoomFactorMm { get; set; }

        /// <summary>
        /// These boolean defaults are lower case; Convert.ToBoolean, which the typed getters shown
        /// elsewhere use, accepts either case.
        /// </summary>
        [Setting("false")]
        bool DrawDiagnostics { get; set; }

        [Setting("true")]
        bool InflateInteractorsInZoom { get; set; }

        /// <summary>
        /// The ExponentialStart and ExponentialZoomed groups mirror each other: each has a Size
        /// pair, a pixel cut-off distance, a degrading-distance fraction and a second Size pair.
        /// </summary>
        [Setting("0.085,0.4")]
        Size ExponentialStartMinAndMax { get; set; }

        [Setting("45")]
        double ExponentialStartCutOfDistanceInPixels { get; set; }

        [Setting("0.8")]
        double ExponentialStartDegradingDistanceInProcent { get; set; }

        [Setting("0.25,0.21")]
        Size ExponentialStartIncrementalAndDegradingSpeedInProcent { get; set; }

        [Setting("0.05,0.2")]
        Size ExponentialZoomedMinAndMax { get; set; }

        [Setting("54")]
        double ExponentialZoomedCutOfDistanceInPixels { get; set; }

        [Setting("0.9")]
        double ExponentialZoomedDegradingDistanceInProcent { get; set; }

        [Setting("0.2,0.9")]
        Size ExponentialZoomedIncrementalAndDegradingSpeedInProcent { get; set; }

        [Setting("15,15")]
        Size ZoomedWindowPaddingSizeInPixels { get; set; }

        [Setting("2.5,4")]
        Size HeadAdjustmentMultiplierInProcent { get; set; }

        [Setting("False")]
        bool AutoHighlightLargeInteractors { get; set; }

        [Setting("10")]
        double OccluderWindowInflationSizeMm { get; set; }
    }
}
