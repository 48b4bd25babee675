/*
 * Gives every component analyser the same run sequence. Run sets Passed to true, reports a start
 * message, runs the subclass's RunAnalysis on a thread-pool task, and reports a done message. It
 * then writes the gathered log text and returns a result built from ComponentId, Passed and
 * RequestedAnalysis. Every progress message and every extra log line goes into one private
 * StringBuilder, so that single log entry covers the whole run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Tech.NETCommon.Logging;
using Tobii.EyeX.Troubleshoot.Scanning.Analysers.Interfaces;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;
using Tobii.EyeX.Troubleshoot.Scanning.Logging;

namespace Tobii.EyeX.Troubleshoot.Scanning.Analysers
{
    public abstract class ComponentAnalyserBase : IComponentAnalyser, IReporter
    {
        /// <summary>
        /// Receives every line from ReportProgress and AppendLogLine, and LogAnalyzeDone writes it
        /// out as one info entry.
        /// </summary>
        private readonly StringBuilder _logBuilder = new StringBuilder();
        protected List<IComponentAnalyser> RequestedAnalysis = new List<IComponentAnalyser>(); 

        public abstract ComponentId ComponentId { get;  }
        public bool Passed { get; protected set; }
        public abstract ScanningSteps ScanningStep { get; }

        public virtual event EventHandler<ProgressInfo> ProgressMessage;

        public virtual void Dispose()
        {
        }
        
        public Task<ComponentAnalysisResult> Run(CancellationToken cancellationToken)
        {
            // The token only stops the task if it is already cancelled before it starts; after
            // that, RunAnalysis has to check the token itself.
            return Task.Run(() =>
            {
                // Reset first so a run passes unless RunAnalysis lowers Passed to false.
                Passed = true;
                LogAnalyzeStarted();

                RunAnalysis(cancellationToken);

                LogAnalyzeDone();
                return new ComponentAnalysisResult(ComponentId, Passed, RequestedAnalysis);
            }, cancellationToken);
        }

        protected abstract void RunAnalysis(CancellationToken cancellationToken);

        private void LogAnalyzeStarted()
        {
            ReportProgress(new ProgressInfo(ScanningSteps.None, ProgressInfoType.Start, $"Start analyze component {ComponentId}"));
        }

        private void LogAnalyzeDone()
        {
            var result = Passed ? "Success" : "Error";
            ReportProgress(new ProgressInfo(ScanningSteps.None, ProgressInfoType.Done, $"Completed analyze of component {ComponentId} with result {result}"));
            // Runs after the done message is appended, so the written log ends with the result
            // line.
            this.LogInfo(_logBuilder.ToString());
        }

        #region IReporter implementation
        public void ReportProgress(ProgressInfo info)
        {
            _logBuilder.AppendLine(info.Message);
            // Raised on whichever thread calls ReportProgress, which during Run is the thread-pool
            // thread.
            ProgressMessage?.Invoke(this, info);
        }

        public void AppendLogLine(string message)
        {
            _logBuilder.AppendLine(message);
        }
        #endregion

    }
}
