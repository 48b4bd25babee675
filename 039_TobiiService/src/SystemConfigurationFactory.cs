using Tobii.Tech.NETCommon.IO;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Service
{
    internal sealed class SystemConfigurationFactory : ISystemConfigurationFactory
    {
        private readonly ITimerFactory _timerFactory;

        public SystemConfigurationFactory(ITimerFactory timerFactory)
        {
            _timerFactory = timerFactory;
        }

        public ISystemConfigurationHelper Create(string systemConfigurationPath)
        {
            return new SystemConfigurationHelper(systemConfigurationPath, new FileSystem(), new ThreadSleeper(_timerFactory));
        }
    }
}
