/*
 * Declares the typed accelerator settings group. Each attribute carries the default string that
 * UserSettings returns when nothing is stored, and members without a setter are read-only through
 * this interface.
 */
namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    using System;
    using Framework;

    /// <summary>
    /// Disposable because UserSettings disposes its Accelerator group when it is disposed itself.
    /// </summary>
    public interface IAcceleratorSettings :IDisposable
    {
        [Setting("True")]
        bool Enabled { get; set; }

        [Setting("False")]
        bool EnabledInteractiveElementDetection { get; set; }

        [Setting("True")]
        bool EnableActivateHighlight { get; }

        [Setting("ScrollLock")]
        string InteractorVisualizerToggleKey { get; }

        [Setting("False")]
        bool HasShownChromePluginNotification { get; set; }

        [Setting("False")]
        bool EnableAcceleratorPerformanceStatistics { get; set; }

        [Setting("False")]
        bool EnableProcessesPerformanceStatistics { get; set; }

        [Setting("True")]
        bool EnableLatencyStatistics { get; set; }

        [Setting("1000")]
        int LatencyRecordingFrequency { get; set; }

        /// <summary>
        /// The default is the enum member name "Never" as text, not a number.
        /// </summary>
        [Setting("Never")] 
        TentativeHighlightCondition ShowTentativeHighlightDefault { get; }

        [Setting("23")]
        int TentativeHighlightMinSizeConstraintMm { get; }

        [Setting("0.5")]
        double TentativeBorderWhiteOpacity { get; }

        /// <summary>
        /// Has no [Setting] default because it is a nested settings group rather than a single
        /// stored value.
        /// </summary>
        IAcceleratedApplicationsSettings AcceleratedApplications { get; }

    }
}
