namespace Tobii.EyeX.Interaction.Foundation.PowerManagementNativeMethods
{
  using System;
  using System.Runtime.InteropServices;

  /// <summary>
  /// Contains information about a power management event.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 4)]
  public struct POWERBROADCAST_SETTING
  {
    /// <summary>The GUID identifies an instance of a power management event.</summary>
    public Guid PowerSetting;

    /// <summary>Contains the data associated with the power management event.</summary>
    public int DataLength;
  }
}
