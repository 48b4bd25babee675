/*
 * Records the Windows Hello state from the injected strategy twice, once at startup and again
 * during disposal, so a state changed while running is also captured at shutdown.
 */
using Tobii.EyeX.Interaction.Core.Constraints;

namespace Tobii.EyeX.Interaction.Statistics.Modules
{
    public class WindowsHelloInfoStatisticsModule : StatisticsModuleBase
    {
        private readonly IGetWindowsHelloStateStrategy _getWindowsHelloStateStrategy;

        public WindowsHelloInfoStatisticsModule(IGetWindowsHelloStateStrategy getWindowsHelloStateStrategy)
        {
            _getWindowsHelloStateStrategy = getWindowsHelloStateStrategy;
        }

        public override void OnStartup()
        {
            Record(StatisticsKeys.WindowsHelloStatus, _getWindowsHelloStateStrategy.CheckWindowsHelloState());
        }

        protected override void DisposeManagedResources()
        {
            // Runs before base disposal. Record does nothing if Init was never called.
            Record(StatisticsKeys.WindowsHelloStatus, _getWindowsHelloStateStrategy.CheckWindowsHelloState());
            base.DisposeManagedResources();
        }
    }
}
