/*
 * Builds a screen grabber for a rectangle, choosing the backend by Windows version: DXGI on
 * Windows 8 or later, Direct3D 9 on Windows 7 SP1, GDI otherwise. The DXGI and Direct3D 9 paths
 * look for the adapter or output that fully contains the rectangle and throw ArgumentException
 * when none does. One Direct3D object is created on first use, passed to each Direct3D 9 grabber,
 * and disposed with the factory.
 */
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Configuration;
using Tobii.EyeX.Interaction.Core.Utils;
using SharpDX.Direct3D9;
using Castle.Core.Internal;
using System.Windows.Forms;

namespace Tobii.EyeX.Interaction.Core.ScreenChangesDetection.ScreenGrabbers
{
  public class ScreenGrabberFactory : DisposableBaseWithoutFinalizer, IScreenGrabberFactory
  {
    /// <summary>
    /// A static object, so every DXGI grabber from any factory instance receives the same lock.
    /// </summary>
    private static readonly object DXGIApiLock = new object();

    /// <summary>
    /// Stays null until the first Direct3D 9 grabber is requested; disposed and cleared in
    /// DisposeManagedResources.
    /// </summary>
    private SharpDX.Direct3D9.Direct3D _direct3D;

    public ScreenGrabberFactory()
    {
      this._direct3D = null;
    }

    public IScreenGrabber Create(Rectangle screenRectangle)
    {
      if (EnvironmentHelper.IsWindows8OrHigher)
        return this.CreateDXGIGrabber(screenRectangle);
      return !EnvironmentHelper.IsWindows7SP1OrHigher ? (IScreenGrabber) new GDIGrabber(screenRectangle) : (IScreenGrabber) this.CreateDX9Grabber(screenRectangle);
    }

    protected override void DisposeManagedResources()
    {
      if (this._direct3D != null)
      {
        this._direct3D.Dispose();
        this._direct3D = null;
      }
      base.DisposeManagedResources();
    }

    /// <summary>
    /// Converts the rectangle to integers, truncating any fractions, and returns the device name of
    /// the first screen whose bounds fully contain it. A rectangle that spans two monitors matches
    /// none and throws.
    /// </summary>
    private static string GetDeviceName(Rectangle screenRectangle)
    {
      System.Drawing.Rectangle rectangle = new System.Drawing.Rectangle((int) screenRectangle.X, (int) screenRectangle.Y, (int) screenRectangle.Width, (int) screenRectangle.Height);
      foreach (Screen allScreen in Screen.AllScreens)
      {
        if (allScreen.Bounds.Contains(rectangle))
          return allScreen.DeviceName;
      }
      throw new ArgumentException("Invalid screen rectangle", "screenRectangle");
    }

    private DX9Grabber CreateDX9Grabber(Rectangle screenRectangle)
    {
      if (this._direct3D == null)
        this._direct3D = new SharpDX.Direct3D9.Direct3D();
      string deviceName = ScreenGrabberFactory.GetDeviceName(screenRectangle);
      foreach (AdapterInformation adapter in this._direct3D.Adapters)
      {
        // Adapter and screen device names are compared ignoring case.
        if (adapter.Details.DeviceName.Equals(deviceName, StringComparison.OrdinalIgnoreCase))
          return new DX9Grabber(this._direct3D, adapter.Adapter, screenRectangle);
      }
      throw new ArgumentException("Cannot find adapter for screen rectangle", "screenRectangle");
    }

    /// <summary>
    /// Searches every adapter's outputs for the first one whose desktop bounds contain the
    /// rectangle. The finally blocks dispose all enumerated outputs and adapters when the loop
    /// ends, whether by returning a grabber or by running out of adapters.
    /// </summary>
    private DXGIGrabber CreateDXGIGrabber(Rectangle screenRectangle)
    {
      using (SharpDX.DXGI.Factory1 factory1 = new SharpDX.DXGI.Factory1())
      {
        SharpDX.DXGI.Adapter1[] adapters1 = factory1.Adapters1;
        try
        {
          foreach (SharpDX.DXGI.Adapter1 adapter in adapters1)
          {
            SharpDX.DXGI.Output[] outputs = adapter.Outputs;
            try
            {
              SharpDX.DXGI.Output screenOutput = outputs.FirstOrDefault<SharpDX.DXGI.Output>(o => o.Description.DesktopBounds.ToRectangle().Contains(screenRectangle));
              if (screenOutput != null)
                return new DXGIGrabber(adapter, screenOutput, screenRectangle, ScreenGrabberFactory.DXGIApiLock);
            }
            finally
            {
              outputs.ForEach<SharpDX.DXGI.Output>(o => o.Dispose());
            }
          }
        }
        finally
        {
          adapters1.ForEach<SharpDX.DXGI.Adapter1>(a => a.Dispose());
        }
      }
      // Reached only when no output on any adapter contains the whole rectangle.
      throw new ArgumentException("Cannot find Output for screen rectangle", "screenRectangle");
    }
  }
}
