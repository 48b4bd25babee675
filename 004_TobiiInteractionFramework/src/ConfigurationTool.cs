/*
 * Names configuration tools: the first six run from 1 to 6, and the rest sit in a separate block
 * from 10000000 to 10000006.
 */
using System;

namespace Tobii.Interaction.Framework
{
	[CLSCompliant(true)]
	public enum ConfigurationTool
	{
		EyeXSettings = 1,
		Recalibrate = 2,
		GuestCalibration = 3,
		CreateNewProfile = 4,
		TestEyeTracking = 5,
		Diagnostics = 6,
		SetupDisplay = 10000000,
		EyePosition = 10000001,
		EyeCapture = 10000002,
		FirmwareUpgrade = 10000003,
		CheckForUpdates = 10000004,
		RetailCalibration = 10000005,
		Resolve = 10000006
	}
}
