/*
 * Entry point that names the STA UI thread, configures logging, then runs the WPF App as a single
 * instance keyed by the current session.
 */
namespace ZalreRia.WindowsControl.ConfigurationGuide
{
  using System;
  using System.Diagnostics;
  using System.Threading;
  using System.Windows;
  using ZalreRia.SharedComponents.Application;
  using ZalreRia.SharedComponents.Logging;

  internal static class Program
  {
    [STAThread]
    public static void Main(string[] args) 
    {
      Thread.CurrentThread.Name = "WindowsControlConfigurationGuide_STAThread";
      Log.Configure("Windows Control Configuration Guide");

      // Adding the session ID to the instance name makes the name differ for each Windows session.
      int sessionID = Process.GetCurrentProcess().SessionId;
      new App().RunAsSingleInstance("ZalreRia.WindowsControl.ConfigurationGuide_" + sessionID, args);
    }
  }
}
