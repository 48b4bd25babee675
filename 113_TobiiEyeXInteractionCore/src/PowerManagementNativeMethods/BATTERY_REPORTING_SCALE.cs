namespace Tobii.EyeX.Interaction.Foundation.PowerManagementNativeMethods
{
  // struct BATTERY_REPORTING_SCALE, MSDN:
  // http://msdn.microsoft.com/en-us/library/windows/desktop/aa372677.aspx
  // http://www.pinvoke.net/index.aspx?secure=1&site=www&paging=powersetrequest#BATTERY_REPORTING_SCALE
  public struct BATTERY_REPORTING_SCALE
  {
    // Granularity = percentage between each power level
    // For example: If Granularity = 25, then the reporting scale will include 5 battery power levels: 
    //    0% (critically low), 25% (low), 50% (medium), 75%, and 100% (full). 
    // The operating system uses the Granularity value to determine when 
    // to transition to higher or (especially) lower power levels.
    public ulong Granularity;

    // remaining capacity, mWatt-hour
    public ulong Capacity;
  } // struct BATTERY_REPORTING_SCALE
}
