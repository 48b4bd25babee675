/*
 * Base for statistics modules: it holds the recorder passed to Init and forwards Record calls to
 * it. Calls are skipped while no recorder is set. Subclasses supply OnStartup and may extend
 * disposal.
 */
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Logging.Statistics;

namespace Tobii.EyeX.Interaction.Statistics.Modules
{
    public abstract class StatisticsModuleBase : DisposableBase, IStatisticsModule
    {
        // Protected so implementing classes can bypass it
        protected IStatisticsRecorder StatisticsRecorder;

        public virtual void Init(IStatisticsRecorder statisticsRecorder)
        {
            StatisticsRecorder = statisticsRecorder;
        }

        public abstract void OnStartup();

        protected override void DisposeManagedResources()
        {
            base.DisposeManagedResources();
        }

        /// <summary>
        /// The params array lets callers pass any number of values under one key.
        /// </summary>
        protected void Record(string key, params object[] arguments)
        {
            StatisticsRecorder?.Record(key, arguments);
        }
    }
}
