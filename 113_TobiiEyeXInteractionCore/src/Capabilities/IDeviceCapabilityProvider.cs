using System;

namespace Tobii.EyeX.Interaction.Core.Capabilities
{
	/// <summary>
	/// Values combine as flags: Gaze|Presence is 3, which is the highest value the provider
	/// records.
	/// </summary>
	[Flags]
	public enum DeviceCapability
	{
		None,
		Presence,
		Gaze = 1 << 1,
	}

	public interface IDeviceCapabilityProvider
	{
		/// <summary>
		/// Notify when current device capability has changed
		/// </summary>
		event EventHandler CurrentCapabilityChanged;

		/// <summary>
		/// Notify when Highest device capability that has ever been connected to this device, has changed
		/// </summary>
		event EventHandler HighestEverCapabilityChanged;

		/// <summary>
		/// Current device capability from last update
		/// </summary>
		DeviceCapability CurrentDeviceCapability { get; }

		/// <summary>
		/// Returns the highest device capability that has ever been connected
		/// </summary>
		DeviceCapability HighestEverConnectedDeviceCapability { get; }
	}
}
