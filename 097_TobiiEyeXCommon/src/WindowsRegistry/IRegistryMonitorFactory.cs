/*
 * Creates a registry monitor for a path; the filter defaults to LAST_SET when omitted.
 */
namespace Tobii.EyeX.Common.WindowsRegistry
{
    public interface IRegistryMonitorFactory
    {
        IRegistryMonitor CreateRegistryMonitor(string registryPath, RegistryChangeMonitor.REG_NOTIFY_CHANGE filter = RegistryChangeMonitor.REG_NOTIFY_CHANGE.LAST_SET);
    }
}
