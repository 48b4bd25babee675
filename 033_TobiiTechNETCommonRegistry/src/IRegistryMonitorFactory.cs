/*
 * Creates registry monitors from either a full path string or a hive, path and view.
 */
using Microsoft.Win32;

namespace Tobii.Tech.NETCommon.Registry
{
    public interface IRegistryMonitorFactory
    {
        IRegistryMonitor CreateRegistryMonitor(
            string registryPath,
            RegistryChangeMonitor.REG_NOTIFY_CHANGE filter = RegistryChangeMonitor.REG_NOTIFY_CHANGE.NAME
                                                              | RegistryChangeMonitor.REG_NOTIFY_CHANGE.LAST_SET);

        IRegistryMonitor CreateRegistryMonitor(
            RegistryHive hive,
            string path,
            RegistryView view,
            RegistryChangeMonitor.REG_NOTIFY_CHANGE filter = RegistryChangeMonitor.REG_NOTIFY_CHANGE.NAME
                                                             | RegistryChangeMonitor.REG_NOTIFY_CHANGE.LAST_SET);
    }
}
