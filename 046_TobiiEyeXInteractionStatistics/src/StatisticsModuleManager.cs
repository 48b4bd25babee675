/*
 * Owns the modules resolved from the container. The constructor copies the sequence once and calls
 * Init with the shared recorder on each module; OnStartup later starts them in the same order.
 * Copying to a list means both passes go over the same module instances.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Logging.Statistics;

namespace Tobii.EyeX.Interaction.Statistics
{
    public class StatisticsModuleManager : DisposableBase, IStatisticsModuleManager
    {
        private readonly IEnumerable<IStatisticsModule> _statisticsModules;

        public StatisticsModuleManager(IEnumerable<IStatisticsModule> statisticsRecorderModules, IStatisticsRecorder statisticsRecorder)
        {
            _statisticsModules = statisticsRecorderModules.ToList();
            foreach (var module in _statisticsModules)
            {
                module.Init(statisticsRecorder);
            }
        }

        public void OnStartup()
        {
            foreach (var module in _statisticsModules)
            {
                module.OnStartup();
            }
        }

        protected override void Dispose(bool isDisposingManagedResources)
        {
            base.Dispose(isDisposingManagedResources);
        }
    }
}
