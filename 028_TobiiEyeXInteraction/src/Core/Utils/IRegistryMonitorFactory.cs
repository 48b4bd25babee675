/*
 * Creates a registry monitor for a base key under a RegistryKey, recursive by default.
 */
using Microsoft.Win32;

namespace Tobii.EyeX.Interaction.Core.Utils
{
	public interface IRegistryMonitorFactory
	{
		IRegistryMonitor CreateRegistryMonitor(RegistryKey registry, string baseKey, bool recursive = true);
	}
}
