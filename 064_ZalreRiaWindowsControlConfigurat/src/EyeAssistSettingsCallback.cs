/*
 * Empty settings callback contract whose callbacks are not marshalled onto the synchronization
 * context of the thread that opened it.
 */
namespace ZalreRia.WindowsControl.ConfigurationGuide
{
  using System.ServiceModel;
  using ZalreRia.EyeAssist.Client.Settings;

  [ServiceContract,
    CallbackBehavior(UseSynchronizationContext = false)]
  public class EyeAssistSettingsCallback : SettingsCallback
  {
  }
}
