/*
 * Finds the start screen and taskbar windows by class name through User32Facade and can hide the
 * start screen. It also owns a MetroHelper, which is force-initialized on Windows 8 or later.
 */
namespace Tobii.EyeX.Interaction.Core.Win8Concepts
{
  using Common.Configuration;
  using Common.Interop;
  using Tobii.Tech.NETCommon.Interop;
  using Common.Presentation;
  using System;

  public sealed class Win8Ui : IDisposable
  {
    private readonly User32Facade _user32;

    public Win8Ui(User32Facade user32)
    {
      _user32 = user32;
      Metro = new MetroHelper();
      if (EnvironmentHelper.IsWindows8OrHigher)
      {
        Metro.ForceInitialization();
      }
    }

    public MetroHelper Metro { get; private set; }

    public IntPtr FindStartWindowHandle()
    {
      return _user32.FindWindow("ImmersiveLauncher", null);
    }

    public IntPtr FindShellTrayWindowHandle()
    {
      return _user32.FindWindow("Shell_TrayWnd", null);
    }

    public void HideStartWindow()
    {
      var hwnd = FindStartWindowHandle();
      // Show command 0 is SW_HIDE.
      _user32.ShowWindow(hwnd, 0);
    }

    public void Dispose()
    {
      // Setting Metro to null makes repeated Dispose calls do nothing.
      if (Metro != null)
      {
        Metro.Dispose();
        Metro = null;
      }
    }
  }
}
