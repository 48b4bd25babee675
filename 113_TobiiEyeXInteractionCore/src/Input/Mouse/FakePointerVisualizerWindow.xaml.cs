using System;
using System.ComponentModel;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Interaction.Core.Views;


namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
  using Tobii.Tech.NETCommon.Mathematics;
  using System.Windows.Controls;
  using System.Windows.Threading;
  using Tobii.EyeX.Common;
  using IEyeTrackingScreenProvider = Tobii.EyeX.Interaction.TemporaryCommon.IEyeTrackingScreenProvider;
  using Tobii.Tech.NETCommon.Timing;
  using ThrottledInvoker = Tobii.EyeX.Common.Utils.ThrottledInvoker;

  /// <summary>
  /// This window visualizes the place where we put the mouse cursor when tracking touch. In practice
  /// it just shows the crosshair on the screen until the finger is lifted.
  /// </summary>
  public sealed partial class FakePointerVisualizerWindow : NotCloseableOverlayWindow, IDisposable
  {
    /// <summary>
    /// All pointer work is marshalled onto this dispatcher, so HidePointer and ShowAt may be called
    /// from any thread.
    /// </summary>
    private readonly Dispatcher _dispatcher;
    private readonly ThrottledInvoker _throttledTouchTeleportVisualizer;

    /// <summary>Constructor.</summary>
    /// <param name="eyeTrackingScreenProvider">Eye tracking screen provider</param>
    /// <param name="dispatcher">Dispatcher for operations</param>
    public FakePointerVisualizerWindow(IEyeTrackingScreenProvider eyeTrackingScreenProvider, Dispatcher dispatcher)
      : base(eyeTrackingScreenProvider, false, true)
    {
      _dispatcher = dispatcher;
      // A zero default interval; ShowAt passes its own delay for each trailing-edge trigger.
      _throttledTouchTeleportVisualizer = new ThrottledInvoker(0, dispatcher);
      Title = "Tobii Fake Pointer Visualizer";

      // Must run after the base constructor so the named Canvas and Image exist before any ShowAt
      // call.
      InitializeComponent();
    }

    /// <summary>Hides the pointer.</summary>
    public void HidePointer()
    {
      // Reset first so a delayed show queued earlier cannot bring the window back after this hide.
      _dispatcher.InvokeAsync(() =>
      {
        _throttledTouchTeleportVisualizer.Reset();
        Hide();
      });
    }

    /// <summary>Shows the pointer at the point.</summary>
    /// <param name="point">The point.</param>
    /// <param name="delay">In case it takes a while to click in the area of interest we want the window to hide at first, and then appear after a certain delay. Hence a non-zero value  will hide the window until at least the given delay. </param>
    public void ShowAt(Vector2 point, int delay = 0)
    {
      _dispatcher.InvokeAsync(() =>
      {
        // A zero delay shows at once and cancels any pending delayed show, so an older point
        // cannot overwrite this one.
        if (delay == 0)
        {
          _throttledTouchTeleportVisualizer.Reset();
          ShowAtInternal(point);
        }
        else
        {
          // Trailing edge: repeated calls within the delay restart the wait, and only the last
          // point is shown.
          _throttledTouchTeleportVisualizer.Trigger(() => ShowAtInternal(point), TriggerMethod.Delay, delay);
        }
      });
    }

    /// <summary>
    /// Must run on the dispatcher thread, since it touches window state.
    /// </summary>
    private void ShowAtInternal(Vector2 point)
    {
      Show();
      // Point is in physical pixels; Left and Top need device-independent units, so it is
      // converted against this window's screen.
      var diuPoint = ScreenManager.PixelsToDiu(this, point);
      Left = diuPoint.X;
      Top = diuPoint.Y;
    }

    /// <summary>Disposes the object.</summary>
    public void Dispose()
    {
      _throttledTouchTeleportVisualizer.Dispose();
    }

    /// <summary>
    /// Closing is always cancelled so the same window instance can be shown again; Hide is the only
    /// way to remove it.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
      e.Cancel = true;
      base.OnClosing(e);
    }
  }
}
