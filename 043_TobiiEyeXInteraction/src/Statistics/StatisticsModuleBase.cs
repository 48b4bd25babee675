/*
 * Base for statistics modules: holds the recorder passed to Init and offers Record, which does
 * nothing until Init has supplied a recorder.
 */
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Interaction.Statistics;

public abstract class StatisticsModuleBase : DisposableBase, IStatisticsModule
{
    protected IStatisticsRecorder StatisticsRecorder;

    public abstract void OnStartup();

    public virtual void Init(IStatisticsRecorder statisticsRecorder)
    {
        StatisticsRecorder = statisticsRecorder;
    }
    
    protected override void DisposeManagedResources()
    {
        base.DisposeManagedResources();
    }

    protected void Record(string key, params object[] arguments)
    {
        StatisticsRecorder?.Record(key, arguments);
    }
}
