/*
 * Watches mouse input for the interaction layer and keeps a shared mouse-state object up to date.
 * While running, it subscribes to move, button and wheel events from the injected mouse, stamps
 * their times into MouseState and re-raises them as its own events. It also subscribes to
 * raw-input packets, which identify the device that sent them, and switches CurrentInputType
 * between Mouse and Touchpad whenever the device name changes. WarpTo moves the cursor either
 * inside the tracked screen or to the centre of a neighbouring screen. OnRun attaches every
 * handler and OnHalt detaches the same set, so events arrive only between those calls.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using Tobii.Tech.NETCommon.Input.RawInput;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.RawInput;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
  public class MouseManager : RunnableBase, IMouseManager, IRunnable, IKnowIfRunning
  {
    /// <summary>
    /// Backing field for CurrentInputType; assign through the property so that
    /// CurrentInputTypeChanged is raised.
    /// </summary>
    private InputType _currentInputType;
    /// <summary>
    /// Margin from the tracked screen's edges passed to PadToRect in WarpTo; it is read once here,
    /// so later changes to the user setting are not seen by this instance.
    /// </summary>
    private readonly int _minScreenEdgeDistance;
    private readonly Tobii.Tech.NETCommon.Input.Mouse.IMouse _mouse;
    private readonly User32Facade _user32;
    private readonly MouseRawInputProvider _mouseRawInputProvider;
    private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
    private readonly InputNamingService _inputNamingService;
    /// <summary>
    /// Name of the device behind the last raw packet that was handled; starts empty and is compared
    /// with each new packet's name to detect a device switch.
    /// </summary>
    private string _lastInputName;

    /// <summary>
    /// Every event starts with an empty handler, so it can be raised directly without a null check
    /// even when nothing has subscribed.
    /// </summary>
    public event EventHandler<Tobii.Tech.NETCommon.Input.EventArguments.MouseMoveEventArgs> MouseMove = (sender, args) =>
                                                                                                    {
                                                                                                    };

    public event EventHandler MouseNonMoveEvent = (sender, args) =>
                                                 {
                                                 };

    public event EventHandler AnyMouseEvent = (sender, args) =>
                                             {
                                             };

    public event EventHandler TouchpadAdded = (sender, args) =>
                                             {
                                             };

    public event EventHandler CurrentInputTypeChanged = (sender, args) =>
                                                       {
                                                       };

    public IMouseStateManager MouseState { get; private set; }

    /// <summary>
    /// The setter raises CurrentInputTypeChanged only on a real change, with this as sender and
    /// null arguments; repeated packets from the same kind of device stay silent.
    /// </summary>
    public InputType CurrentInputType
    {
      get
      {
        return this._currentInputType;
      }
      private set
      {
        if (this._currentInputType == value)
          return;
        this._currentInputType = value;
        this.CurrentInputTypeChanged((object) this, (EventArgs) null);
      }
    }

    /// <summary>
    /// Incremented for every raw packet received while running, including packets from a device
    /// that has not changed.
    /// </summary>
    public long RawMouseEventCount { get; private set; }

    public MouseManager(IEyeTrackingScreenProvider eyeTrackingScreenProvider, IUserSettings userSettings, Tobii.Tech.NETCommon.Input.Mouse.IMouse mouse, User32Facade user32, MouseRawInputProvider mouseRawInputProvider, IMouseStateManager mouseStateManager)
    {
      this.MouseState = mouseStateManager;
      this._lastInputName = "";
      this._inputNamingService = new InputNamingService();
      this._eyeTrackingScreenProvider = eyeTrackingScreenProvider;
      this._mouse = mouse;
      this._user32 = user32;
      this._mouseRawInputProvider = mouseRawInputProvider;
      this._minScreenEdgeDistance = userSettings.CursorAcceleration.MinScreenEdgeDistance;
      // Touchpad detection from the naming service is re-raised to this class's subscribers,
      // keeping the original sender.
      this._inputNamingService.TouchpadAdded += (EventHandler)((sender, args) => this.TouchpadAdded((object)sender, args));
    }

    protected override void OnRun()
    {
      this._mouse.MouseMove += new EventHandler<Tobii.Tech.NETCommon.Input.EventArguments.MouseMoveEventArgs>(this.OnMouseMove);
      this._mouse.MouseDown += new EventHandler<Tobii.Tech.NETCommon.Input.EventArguments.MouseButtonEventArgs>(this.OnMouseDown);
      this._mouse.MouseUp += new EventHandler<Tobii.Tech.NETCommon.Input.EventArguments.MouseButtonEventArgs>(this.OnMouseUp);
      this._mouse.MouseWheel += new EventHandler<Tobii.Tech.NETCommon.Input.EventArguments.MouseWheelEventArgs>(this.OnMouseWheel);
      this._mouseRawInputProvider.RawInputData += new EventHandler<Tobii.Tech.NETCommon.Input.RawInput.RawMouseInputDataEventArgs>(this.RawprovOnRawInputData);
    }

    /// <summary>
    /// A delegate built from the same method and target compares equal to the one added in OnRun,
    /// so each removal detaches the matching handler.
    /// </summary>
    protected override void OnHalt()
    {
      this._mouse.MouseMove -= new EventHandler<Tobii.Tech.NETCommon.Input.EventArguments.MouseMoveEventArgs>(this.OnMouseMove);
      this._mouse.MouseDown -= new EventHandler<Tobii.Tech.NETCommon.Input.EventArguments.MouseButtonEventArgs>(this.OnMouseDown);
      this._mouse.MouseUp -= new EventHandler<Tobii.Tech.NETCommon.Input.EventArguments.MouseButtonEventArgs>(this.OnMouseUp);
      this._mouse.MouseWheel -= new EventHandler<Tobii.Tech.NETCommon.Input.EventArguments.MouseWheelEventArgs>(this.OnMouseWheel);
      this._mouseRawInputProvider.RawInputData -= new EventHandler<Tobii.Tech.NETCommon.Input.RawInput.RawMouseInputDataEventArgs>(this.RawprovOnRawInputData);
    }

    /// <summary>
    /// True when MouseCursorConcealer has hidden the cursor; otherwise asks Win32 GetCursorInfo and
    /// reports hidden unless the CURSOR_SHOWING flag (1) is set.
    /// </summary>
    public bool IsHidden
    {
      get
      {
        if (MouseCursorConcealer.IsMouseCursorHidden)
          return true;
        User32Facade.CURSORINFO pci = new User32Facade.CURSORINFO();
        // Win32 requires cbSize to hold the structure size before GetCursorInfo is called.
        pci.cbSize = Marshal.SizeOf(typeof (User32Facade.CURSORINFO));
        this._user32.GetCursorInfo(out pci);
        return (pci.flags & 1) != 1;
      }
    }

    /// <summary>
    /// Counts the packet, then does the device lookup only when the name differs from the last one.
    /// For example, touchpad packets followed by a mouse packet make one lookup, one statistic and
    /// a switch to InputType.Mouse; further mouse packets return early.
    /// </summary>
    private void RawprovOnRawInputData(object sender, Tobii.Tech.NETCommon.Input.RawInput.RawMouseInputDataEventArgs data)
    {
      this.RawMouseEventCount = this.RawMouseEventCount + 1L;
      string name = data.Name;
      // string.Equals is an ordinal, case-sensitive comparison; _lastInputName is updated only
      // after the lookup and the statistic have been recorded.
      if (this._lastInputName.Equals(name))
        return;
      PointingDevice deviceDescription = this._inputNamingService.GetDeviceDescription(data.Name);
      this.CurrentInputType = deviceDescription.IsTouchpad ? InputType.Touchpad : InputType.Mouse;
      StatisticRecorder.Record("mouse.device.changed", (object) deviceDescription);
      this._lastInputName = name;
    }

    private void OnMouseMove(object sender, Tobii.Tech.NETCommon.Input.EventArguments.MouseMoveEventArgs e)
    {
      // MouseState.AddHistory decides whether a move counts; when it returns false, neither
      // MouseMove nor AnyMouseEvent is raised.
      if (!this.MouseState.AddHistory(e))
        return;
      this.MouseMove((object) this, e);
      this.AnyMouseEvent((object) this, (EventArgs) e);
    }

    private void OnMouseDown(object sender, Tobii.Tech.NETCommon.Input.EventArguments.MouseButtonEventArgs e)
    {
      // Down and up share one timestamp, LastButtonToggle, so state code sees the latest press or
      // release alike.
      this.MouseState.LastButtonToggle = DateTime.UtcNow;
      this.MouseNonMoveEvent((object) this, (EventArgs) null);
      this.AnyMouseEvent((object) this, (EventArgs) null);
    }

    private void OnMouseUp(object sender, Tobii.Tech.NETCommon.Input.EventArguments.MouseButtonEventArgs e)
    {
      this.MouseState.LastButtonToggle = DateTime.UtcNow;
      this.MouseNonMoveEvent((object) this, (EventArgs) null);
      this.AnyMouseEvent((object) this, (EventArgs) null);
    }

    private void OnMouseWheel(object sender, Tobii.Tech.NETCommon.Input.EventArguments.MouseWheelEventArgs e)
    {
      // The wheel time is stored before the delta and cursor position are recorded and the events
      // are raised.
      this.MouseState.LastWheelTime = DateTime.UtcNow;
      StatisticRecorder.Record("mouse.wheel", (object) e.Data.Delta, (object) e.Data.CurrentPositionPx.X, (object) e.Data.CurrentPositionPx.Y);
      this.MouseNonMoveEvent((object) this, (EventArgs) null);
      this.AnyMouseEvent((object) this, (EventArgs) null);
    }

    public bool IsMouseOnTrackedScreen()
    {
      // Uses the position kept in MouseState, not a fresh OS query, so the result depends on how
      // recent the last accepted move was.
      return this._eyeTrackingScreenProvider.TrackedScreen.DeviceBounds.Contains(this.MouseState.CurrentMousePosition.ToOldVector2());
    }

    /// <summary>
    /// Points more than 10% of the tracked width past its left or right edge pick the adjacent
    /// screen's centre. Other points go through PadToRect. With bounds Left 0 and Width 1920, X =
    /// -200 passes the -192 threshold. Vector2.Zero is returned when no move is made: no neighbour,
    /// or the cursor is already on it.
    /// </summary>
    public async Task<Vector2> WarpTo(Vector2 point)
    {
      Vector2 target;
      var trackBounds = this._eyeTrackingScreenProvider.TrackedScreen.DeviceBounds;
      if (point.X < trackBounds.Left - trackBounds.Width * 0.1)
      {
        ScreenInformation targetScreen;
        if (this.TryGetFirstScreenLeftOfTrackedScreen(out targetScreen))
        {
          if (targetScreen.DeviceBounds.Contains(this.MouseState.CurrentMousePosition.ToOldVector2()))
          {
            return Vector2.Zero;
          }
          target = targetScreen.DeviceBounds.Center.ToNewVector2();
        }
        else
        {
          return Vector2.Zero;
        }
      }
      else if (point.X > trackBounds.Right + trackBounds.Width * 0.1)
      {
        ScreenInformation targetScreen;
        if (this.TryGetFirstScreenRightOfTrackedScreen(out targetScreen))
        {
          if (targetScreen.DeviceBounds.Contains(this.MouseState.CurrentMousePosition.ToOldVector2()))
          {
            return Vector2.Zero;
          }
          target = targetScreen.DeviceBounds.Center.ToNewVector2();
        }
        else
        {
          return Vector2.Zero;
        }
      }
      else
      {
        target = point.PadToRect((Rect) trackBounds, this._minScreenEdgeDistance);
      }
      // LastTeleported is stamped before the move is dispatched to the UI thread.
      this.MouseState.LastTeleported = DateTime.UtcNow;
      // SetCursorPosition runs on the WPF dispatcher; awaiting it means AnyMouseEvent fires only
      // after the move. Coordinates are cast to int, truncating toward zero, so 959.7 becomes 959.
      await Application.Current.Dispatcher.InvokeAsync((() =>
      {
        bool b = MouseCursorUtils.SetCursorPosition(new System.Windows.Point((double)(int)target.X, (double)(int)target.Y));
        StatisticRecorder.Record("mouse.teleport.performed", (object)(int)target.X, (object)(int)target.Y, (object) b);
      }));
      AnyMouseEvent.Invoke(this, null);
      return target;
    }

    /// <summary>
    /// Finds the first screen whose right edge lies within 2 units of the tracked screen's left
    /// edge. For example, a tracked Left of 1920 matches a screen with Right 1919. Any exception
    /// while reading the screens gives false. Otherwise the result counts as found only when it
    /// differs from a freshly constructed ScreenInformation.
    /// </summary>
    public bool TryGetFirstScreenLeftOfTrackedScreen(out ScreenInformation foundScreen)
    {
      ScreenInformation trackedScreen = this._eyeTrackingScreenProvider.TrackedScreen;
      Tobii.EyeX.Common.Mathematics.Rectangle trackBounds = trackedScreen.DeviceBounds;
      try
      {
        foundScreen = this._eyeTrackingScreenProvider.Screens.FirstOrDefault<ScreenInformation>((screen => (double)Math.Abs(screen.DeviceBounds.Right - trackBounds.Left) < 2.0));
      }
      catch (Exception)
      {
        foundScreen = new ScreenInformation();
        return false;
      }
      return !foundScreen.Equals((object)new ScreenInformation());
    }

    /// <summary>
    /// Mirror of the left-hand search: matches a screen whose left edge is within 2 units of the
    /// tracked screen's right edge, with the same rules for exceptions and for the empty result.
    /// </summary>
    public bool TryGetFirstScreenRightOfTrackedScreen(out ScreenInformation foundScreen)
    {
      ScreenInformation trackedScreen = this._eyeTrackingScreenProvider.TrackedScreen;
      Tobii.EyeX.Common.Mathematics.Rectangle trackBounds = trackedScreen.DeviceBounds;
      try
      {
        foundScreen = this._eyeTrackingScreenProvider.Screens.FirstOrDefault<ScreenInformation>((screen => (double)Math.Abs(screen.DeviceBounds.Left - trackBounds.Right) < 2.0));
      }
      catch (Exception)
      {
        foundScreen = new ScreenInformation();
        return false;
      }
      return !foundScreen.Equals((object)new ScreenInformation());
    }
  }
}
