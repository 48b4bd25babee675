/*
 * Records the Windows Hello state reported by the strategy at startup and again during disposal.
 */
using Tobii.EyeX.Interaction.Foundation.Constraints;
using Tobii.EyeX.Interaction.Foundation.States;

namespace Tobii.EyeX.Interaction.Statistics;

public class WindowsHelloInfoStatisticsModule : StatisticsModuleBase
{
    private readonly IGetWindowsHelloStateStrategy     _getWindowsHelloStateStrategy;

    public WindowsHelloInfoStatisticsModule(IGetWindowsHelloStateStrategy getWindowsHelloStateStrategy)
    {
        _getWindowsHelloStateStrategy = getWindowsHelloStateStrategy;
    }

    public override void OnStartup()
    {
        Record("security.windowshello.status", _getWindowsHelloStateStrategy.CheckWindowsHelloState());
    }

    protected override void DisposeManagedResources()
    {
        // Recording before the base disposal captures the state at shutdown as well, so a change
        // during the session appears as a second record.
        Record("security.windowshello.status", _getWindowsHelloStateStrategy.CheckWindowsHelloState());
        base.DisposeManagedResources();
    }
}
