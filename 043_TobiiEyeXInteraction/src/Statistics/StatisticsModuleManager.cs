/*
 * Hands each statistics module the shared recorder at construction, then starts them all in
 * enumeration order through OnStartup.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Interaction.Statistics;

public class StatisticsModuleManager : DisposableBase, IStatisticsModuleManager
{
    private readonly IEnumerable<IStatisticsModule> _statisticsModules;

    public StatisticsModuleManager(IEnumerable<IStatisticsModule> statisticsRecorderModules, IStatisticsRecorder statisticsRecorder)
    {
        // The sequence is enumerated once into a list, so Init and OnStartup reach the same module
        // objects.
        _statisticsModules = statisticsRecorderModules.ToList();
        
        foreach (var statisticsRecorderModule in _statisticsModules)
        {
            statisticsRecorderModule.Init(statisticsRecorder);
        }
    }

    public void OnStartup()
    {
        foreach (var statisticsRecorderModule in _statisticsModules)
        {
            // Async modules return at their first await, so the loop does not wait for them to
            // finish.
            statisticsRecorderModule.OnStartup();
        }
    }

    protected override void Dispose(bool isDisposingManagedResources)
    {
        base.Dispose(isDisposingManagedResources);
    }
}
