namespace Tobii.EyeX.EyeTracking
{
	internal enum TrackerPowerState
	{
		/// <summary>
		/// Power on.
		/// </summary>
		On,
		/// <summary>
		/// Put the device in a state where it cannot produce any data at all. In contrast to power cycle this requires a
		/// message to wake up and restore `on` mode.
		/// </summary>
		Off,
		/// <summary>
		/// Put the device in `sleep` mode where it cannot produce gaze data. There are some cases where the device will
		/// wake up on its own, but in general a message must be sent to the device to wake it up.
		/// </summary>
		Sleep,
	}
}
