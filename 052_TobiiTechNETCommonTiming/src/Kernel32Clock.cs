using System;
using System.Runtime.InteropServices;

namespace Tobii.Tech.NETCommon.Timing
{
/// <summary>
/// Helper functions to perform on OS-level for platforms that are not natively managed.
/// </summary>
#pragma warning disable 1591
	internal static class Kernel32Clock
	{
		private const string DllImportPath = "kernel32.dll";

		/// <summary>
		/// Returns int because the Win32 BOOL is nonzero on success. SetLastError lets callers read
		/// the failure code.
		/// </summary>
		[DllImport(DllImportPath, SetLastError = true)]
		public static extern int QueryPerformanceCounter(out Int64 count);

		[DllImport(DllImportPath, SetLastError = true)]
		public static extern int QueryPerformanceFrequency(out Int64 frequency);
	}
#pragma warning restore 1591
}
