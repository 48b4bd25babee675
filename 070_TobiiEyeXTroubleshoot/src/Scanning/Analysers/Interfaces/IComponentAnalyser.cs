using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;

namespace Tobii.EyeX.Troubleshoot.Scanning.Analysers.Interfaces
{
    /// <summary>
    /// ComponentAnalyser interface
    /// </summary>
    public interface IComponentAnalyser : IDisposable
    {
        /// <summary>
        /// Occurs when a progress message is generated.
        /// </summary>
        event EventHandler<ProgressInfo> ProgressMessage;

        /// <summary>
        /// Gets the analyser's component id.
        /// </summary>
        ComponentId ComponentId { get; }

        /// <summary>
        /// Gets the scanning step
        /// </summary>
        ScanningSteps ScanningStep { get; }

        /// <summary>
        /// Runs the component analysis.
        /// </summary>
        Task<ComponentAnalysisResult> Run(CancellationToken cancellationToken);
    }
}
