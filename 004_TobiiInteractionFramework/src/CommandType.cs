/*
 * Lists command kinds with explicit values from 1 to 22, with no gaps. Every value is set by hand,
 * so reordering the members leaves their numbers unchanged, and any new member needs its own
 * unused number.
 */
using System;

namespace Tobii.Interaction.Framework
{
	[CLSCompliant(true)]
	public enum CommandType
	{
		ExecuteAction = 1,
		SetState = 2,
		GetState = 3,
		RegisterStateObserver = 4,
		UnregisterStateObserver = 5,
		CommitSnapshot = 6,
		EnableBuiltinKeys = 7,
		DisableBuiltinKeys = 8,
		ClientConnection = 9,
		LaunchEyeTrackingControlPanel = 10,
		RegisterQueryHandler = 11,
		UnregisterQueryHandler = 12,
		DiagnosticsRequest = 13,
		LaunchConfigurationTool = 14,
		SetCurrentProfile = 15,
		DeleteProfile = 16,
		ClientProcessIdList = 17,
		CreateProfile = 18,
		RenameProfile = 19,
		SetProfileCalibrationData = 20,
		FaceIdEnrollment = 21,
		ClearFaceIdEnrollment = 22
	}
}
