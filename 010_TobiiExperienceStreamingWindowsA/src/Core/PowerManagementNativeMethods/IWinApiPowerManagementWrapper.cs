/*
 * Declares a single check of whether the power state for a given information level is active.
 */
namespace Tobii.Experience.Streaming.WindowsAdapter.Core.PowerManagementNativeMethods
{
  public interface IWinApiPowerManagementWrapper
  {
    bool IsActivePowerState(InformationLevel informationLevel);
  }
}
