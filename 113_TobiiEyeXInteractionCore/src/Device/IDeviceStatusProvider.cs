using System;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Interaction.Core.Device
{
	/// <summary>
	/// Provides the tracking device status of the connected tracking device as well as status indicating 
	/// whether it has been enabled.
	/// </summary>
	public interface IDeviceStatusProvider
	{
		event EventHandler EyeTrackingDeviceStatusChanged;

		event EventHandler EyeTrackingEnabledStateChanged;

		/// <summary>
		/// Null means the status is not yet known or is invalid.
		/// </summary>
		EyeTrackingDeviceStatus? EyeTrackingDeviceStatus { get; }

		bool? EyeTrackingEnabledState { get; }
	}
}
