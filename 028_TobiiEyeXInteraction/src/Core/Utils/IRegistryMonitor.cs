/*
 * Disposable monitor that raises RegistryUpdated and reports through IsRunning whether it runs.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.Utils
{
	public interface IRegistryMonitor : IDisposable
	{
		event EventHandler RegistryUpdated;

		bool IsRunning();
	}
}
