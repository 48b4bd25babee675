using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace Tobii.Statistics.Client.Utils.Timer.Win32HPT
{
  /// <summary>
  /// Access to the Kernel32 high resolution performance counter for Windows operating systems.  
  /// </summary>
  internal static class Kernel32Clock
  {
    // The DLL import path
    private const string DllImportPath = "kernel32.dll";

    /// <summary>
    /// p/invoke for QueryPerformanceCounter 
    /// </summary>
    /// <param name="count">QPC tick count</param>
    /// <returns>Success / Failure</returns>
    [DllImport(DllImportPath, SetLastError = true)]
    public static extern int QueryPerformanceCounter(out long count);

    /// <summary>
    /// p/invoke for QueryPerformanceFrequency 
    /// </summary>
    /// <param name="frequency">Clock frequency</param>
    /// <returns>Success / Failure</returns>
    [DllImport(DllImportPath, SetLastError = true)]
    public static extern int QueryPerformanceFrequency(out long frequency);
  }
}
