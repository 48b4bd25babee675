/*
 * Starts the update notifier on a dedicated STA thread. That thread builds an
 * ApplicationSingleInstanceContext from I-Series name, serial-number, settings and eye-tracking
 * helpers, then runs it with the command-line arguments.
 */
using System;
using System.Threading;
using Tobii.Cx.Popup.Common.NameProviders;
using Tobii.Cx.Popup.Common.SerialNumberProviders;
using Tobii.UpdateNotifier;
using Tobii.UpdateNotifier.EyeControl;

namespace Tobii.ISeries.UpdateNotifier
{
  static class Program
  {
    static Thread _thread;

    [STAThread]
    internal static void Main(string[] args)
    {
      _thread = new Thread(() =>
      {
        Thread.CurrentThread.Name = "UpdateNotifier_STAThread";

        var appContext = 
          new ApplicationSingleInstanceContext(new ISeriesNameProvider(),
                                               new ISeriesSerialNumberProvider(),
                                               new SettingsProvider(),
                                               new EyeTrackingServerHelper());

        appContext.Run(args);
      });

      // The apartment state has to be set before Start, because changing it on a started thread
      // throws.
      _thread.SetApartmentState(ApartmentState.STA);
      // Main returns right after this call, but the new foreground thread keeps the process alive.
      _thread.Start();
    }
  }
}
