/*
 * Builds a RegistryChangeMonitor for the given path. The filter defaults to LAST_SET when the
 * caller gives none.
 */
namespace Tobii.EyeX.Common.WindowsRegistry
{
    public class RegistryMonitorFactory : IRegistryMonitorFactory
    {
        public IRegistryMonitor CreateRegistryMonitor(
            string registryPath, 
            RegistryChangeMonitor.REG_NOTIFY_CHANGE filter = RegistryChangeMonitor.REG_NOTIFY_CHANGE.LAST_SET
            )
        {
            return new RegistryChangeMonitor(registryPath, filter);
        }
    }
}
