namespace Tobii.Experience.Streaming.WindowsAdapter.Core.PowerManagementNativeMethods
{
  /// <summary>The SetThreadExecutionState function enables an application to tell the system that it is in use, thus preventing the system from entering sleep or turning off the display while the application is running.<br/>
  /// MSDN description: http://msdn.microsoft.com/en-us/library/windows/desktop/aa373208%28v=vs.85%29.aspx<br/>
  /// pinvoke description: http://www.pinvoke.net/default.aspx/kernel32.SetThreadExecutionState<br/>
  /// See also: http://msdn.microsoft.com/en-us/library/windows/desktop/aa373208%28v=vs.85%29.aspx<br/>
  /// </summary>
  public enum InformationLevel : uint
  {
    // "format: ES_STATE     = (ES_FLAG | ES_FLAG | ...)"

    ES_SYSTEM_REQUIRED = 0x00000001, // Informs the system that the state being set should remain in effect until the next call that uses ES_SYSTEM_REQUIRED and one of the other state flags is cleared.
    /// <summary>
    /// Flags combine bitwise, e.g. ES_CONTINUOUS | ES_DISPLAY_REQUIRED = 0x80000002.
    /// </summary>
    ES_DISPLAY_REQUIRED = 0x00000002, // Informs the system that the state being set should remain in effect until the next call that uses ES_DISPLAY_REQUIRED and one of the other state flags is cleared.
    ES_USER_PRESENT = 0x00000004, // Resets the counter that measures the length of idle time as reported by system idle detection.
    ES_AWAYMODE_REQUIRED = 0x00000040, // Enables away mode. Away mode should be used only by media-recording and media-distribution applications that must perform critical background processing on desktop computers while the computer appears to be sleeping.
    /// <summary>
    /// Without ES_CONTINUOUS the other flags only reset the idle timers once instead of holding the
    /// state.
    /// </summary>
    ES_CONTINUOUS = 0x80000000, // Informs the system that the state being set should remain in effect until the next call that uses ES_CONTINUOUS with one of the other state flags is cleared.
  }
}
