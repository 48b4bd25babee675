namespace Tobii.Interaction
{
	using System;
	using Tobii.Interaction.Wpf;

	/// <summary>
	/// Extension methods for the IHost interface.
	/// </summary>
	public static class HostExtensions
	{
		/// <summary>
		/// Initializes and adds a virtual interactor agent which lets you
		/// sidestep the gaze point data (X, Y) acquisition mechanics and
		/// readily set gaze point data according to your scenario. This is
		/// useful for e.g. eye movement simulation, replay scenarios.
		/// </summary>
		/// <param name="host">The host.</param>
		/// <param name="defaultWindowId">The ID of the default window.</param>
		/// <param name="agentId">The ID of the agent.</param>
		/// <returns>A virtual interactor agent.</returns>
		public static VirtualInteractorAgent InitializeVirtualInteractorAgent(this IHost host, string defaultWindowId, string agentId = null)
		{
			return InitializeAndAddAgent(host, agentId, id => new VirtualInteractorAgent(id, defaultWindowId));
		}

		/// <summary>
		/// Initializes and adds a virtual interactor agent which lets you
		/// sidestep the gaze point data (X, Y) acquisition mechanics and
		/// readily set gaze point data according to your scenario. This is
		/// useful for e.g. eye movement simulation, replay scenarios.
		/// </summary>
		/// <param name="host">The host.</param>
		/// <param name="defaultWindowId">The ID of the default window.</param>
		/// <param name="agentId">The ID of the agent.</param>
		/// <returns>A virtual interactor agent.</returns>
		public static VirtualInteractorAgent InitializeVirtualInteractorAgent(this IHost host, IntPtr defaultWindowId, string agentId = null)
		{
			// The handle is truncated to 32 bits and written as an unsigned decimal string, the
			// form the string overload expects.
			return InitializeAndAddAgent(host, agentId, id => new VirtualInteractorAgent(id, ((uint)defaultWindowId.ToInt32()).ToString()));
		}

		/// <summary>
		/// Initializes and adds a WPF interactor agent.
		/// </summary>
		/// <param name="host">The host.</param>
		/// <param name="agentId">The ID of the agent.</param>
		/// <returns>A WPF interactor agent.</returns>
		public static WpfInteractorAgent InitializeWpfAgent(this IHost host, string agentId = null)
		{
			return InitializeAndAddAgent(host, agentId, id => new WpfInteractorAgent(id, new WpfInteractorProvider(), host));
		}

		/// <summary>
		/// Initializes and adds a virtual windows agent.
		/// </summary>
		/// <param name="host">The host.</param>
		/// <returns>A virtual windows agent</returns>
		public static VirtualWindowsAgent InitializeVirtualWindowsAgent(this IHost host)
		{
			// The empty id is kept, not replaced by a GUID, so only one such agent can be added
			// per host.
			return InitializeAndAddAgent(host, string.Empty, _ => new VirtualWindowsAgent(host));
		}

		private static TAgent InitializeAndAddAgent<TAgent>(IHost host, string agentId, Func<string, TAgent> factory) where TAgent : IInteractorAgent
		{
			// A null id gets a fresh GUID in hyphenated form.
			agentId = agentId ?? Guid.NewGuid().ToString("D");
			var agent = factory(agentId);
			host.AddInteractorAgent(agent);
			return agent;
		}
	}
}
