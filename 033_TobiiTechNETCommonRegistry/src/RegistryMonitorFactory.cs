/*
 * Implements the factory by constructing a new RegistryChangeMonitor for each call, passing the
 * arguments straight through. Nothing is cached, so each call returns a separate instance that the
 * caller owns and must dispose.
 */
using Microsoft.Win32;

namespace Tobii.Tech.NETCommon.Registry
{
    public class RegistryMonitorFactory : IRegistryMonitorFactory
    {
        public IRegistryMonitor CreateRegistryMonitor(
            string registryPath,
            RegistryChangeMonitor.REG_NOTIFY_CHANGE filter = RegistryChangeMonitor.REG_NOTIFY_CHANGE.NAME
                                                              | RegistryChangeMonitor.REG_NOTIFY_CHANGE.LAST_SET)
        {
            // The path string and filter go directly to the RegistryChangeMonitor constructor.
            return new RegistryChangeMonitor(registryPath, filter);
        }

        public IRegistryMonitor CreateRegistryMonitor(
            RegistryHive hive,
            string path,
            RegistryView view,
            RegistryChangeMonitor.REG_NOTIFY_CHANGE filter = RegistryChangeMonitor.REG_NOTIFY_CHANGE.NAME
                                                             | RegistryChangeMonitor.REG_NOTIFY_CHANGE.LAST_SET)
        {
            // Hive, path, view and filter go unchanged to the matching constructor overload.
            return new RegistryChangeMonitor(hive, path, view, filter);
        }
    }
}
