/*
 * Declares the Cdecl signatures of callbacks that native configuration code calls: two
 * enumerations reporting one name per call, a log sink, and two settings-changed notifications
 * with a status and an opaque userData pointer.
 */
using System;
using System.Runtime.InteropServices;
using Tobii.EyeX.Common.Marshalling;

namespace Tobii.EyeX.Config.Internal
{
	internal class CallbackTypes
	{
		/// <summary>
		/// Strings are converted from UTF-8 by the custom marshaler named by type and assembly;
		/// keep each delegate passed to native code referenced while it may be called.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void EnumerateEyeTrackersCallback(
			[MarshalAs( UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common" )]
			string name
		);

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void EnumerateUserProfilesCallback(
			[MarshalAs( UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common" )]
			string name
		);

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void LogCallback(
			DataTypes.TetConfigLogType logType,
			[MarshalAs( UnmanagedType.CustomMarshaler, MarshalType = "Tobii.EyeX.Common.Marshalling.Utf8Marshaler, Tobii.EyeX.Common" )]
			string message
		);

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void SettingsChangedErrorCallback(
			DataTypes.TetConfigStatus errorCode,
			IntPtr userData
		);

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void SettingsChangedCallback(
			DataTypes.TetConfigStatus errorCode,
			IntPtr userData
		);
	}
}
