/*
 * Creates registry monitors through an interface; each call returns a new RegistryChangeMonitor
 * for the given path and change filter.
 */
namespace Tobii.Service.RegistryUtil
{
    interface IRegistryMonitorFactory
    {
        /// <summary>
        /// When no filter is given, LAST_SET is used.
        /// </summary>
        IRegistryMonitor CreateRegistryMonitor(string registryPath, NativeMethods.REG_NOTIFY_CHANGE filter = NativeMethods.REG_NOTIFY_CHANGE.LAST_SET);
    }

    class RegistryMonitorFactory : IRegistryMonitorFactory
    {
        public IRegistryMonitor CreateRegistryMonitor(string registryPath, NativeMethods.REG_NOTIFY_CHANGE filter = NativeMethods.REG_NOTIFY_CHANGE.LAST_SET)
        {
            return new RegistryChangeMonitor(registryPath, filter);
        }
    }
}
