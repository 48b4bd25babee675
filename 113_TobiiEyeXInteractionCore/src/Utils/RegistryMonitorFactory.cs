/*
 * Creates RegistryMonitor instances that share one timer factory, so callers supply only the key,
 * the path and the recursion flag.
 */
using Microsoft.Win32;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public class RegistryMonitorFactory : IRegistryMonitorFactory
    {
        private readonly ITimerFactory _timerFactory;

        public RegistryMonitorFactory(ITimerFactory timerFactory)
        {
            _timerFactory = timerFactory;
        }

        /// <summary>
        /// recursive defaults to true when the caller omits it.
        /// </summary>
        public IRegistryMonitor CreateRegistryMonitor(RegistryKey registry, string baseKey, bool recursive = true)
        {
            return new RegistryMonitor(registry, baseKey, recursive, _timerFactory);
        }

    }
}
