/*
 * Lists device states with explicit values from 1 to 10; 0, the enum's default, matches none of
 * them.
 */
using System;

namespace Tobii.Interaction.Framework
{
	[CLSCompliant(true)]
	public enum EyeTrackingDeviceStatus
	{
		Initializing = 1,
		NotAvailable = 2,
		InvalidConfiguration = 3,
		DeviceNotConnected = 4,
		Tracking = 5,
		TrackingPaused = 6,
		Configuring = 7,
		UnknownError = 8,
		ConnectionError = 9,
		TrackingUnavailable = 10
	}
}
