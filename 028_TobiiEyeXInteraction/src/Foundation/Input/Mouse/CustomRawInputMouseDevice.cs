/*
 * Turns raw-input mouse reports into move, button, double-click and wheel events. Each report is
 * first classed as internally injected, externally injected or raw, and dropped unless that class
 * is enabled. Every event is stamped with the cursor position read from the cursor position
 * manager, and reports with no readable position are dropped. Button reports become down and up
 * events, and a second press of the same button soon after a release adds a double click. Wheel
 * reports keep only their direction, and moves are throttled. Events flow only between Register
 * and Unregister.
 */
using System;
using Tobii.EyeX.Interaction.Core.Win32;
using Tobii.EyeX.Interaction.Foundation.Extensions;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.EventArguments;
using Tobii.Tech.NETCommon.Input.Mouse;
using Tobii.Tech.NETCommon.Input.RawInput;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.TrackingDevice;

namespace Tobii.EyeX.Interaction.Foundation.Input.Mouse
{
  public class CustomRawInputMouseDevice : IMouse
  {
    private readonly IMouseLowLevelInputProvider _mouseLowLevelInputProvider;
    private readonly Tobii.Tech.NETCommon.Timing.ITimestamper _timestamper;
    private readonly ICursorPositionManager _cursorPositionManager;
    /// <summary>
    /// The sources to accept, fixed at construction; they are tested with HasFlag, so combined
    /// flags are honoured.
    /// </summary>
    private readonly EventSourceType _eventSources;
    private double _lastMouseMove;
    private double _lastMouseUp;
    private MouseButton _lastMouseUpButton;
    /// <summary>
    /// Set when a press completes a double click, so the release that follows does not open a new
    /// double-click window.
    /// </summary>
    private bool _doubleClicked;

    public CustomRawInputMouseDevice(EventSourceType eventSourceType, IMouseLowLevelInputProvider mouseLowLevelInputProvider, Tobii.Tech.NETCommon.Timing.ITimestamper timestamper, ICursorPositionManager cursorPositionManager)
    {
      _eventSources = eventSourceType;
      _mouseLowLevelInputProvider = mouseLowLevelInputProvider;
      _timestamper = timestamper;
      _cursorPositionManager = cursorPositionManager;
      _lastMouseMove = timestamper.GetTimestampMs();
    }
    public event EventHandler<MouseMoveEventArgs> MouseMove;
    public event EventHandler<MouseButtonEventArgs> MouseDown;
    public event EventHandler<MouseButtonEventArgs> MouseUp;
    public event EventHandler<MouseButtonEventArgs> MouseDoubleClick;
    public event EventHandler<MouseWheelEventArgs> MouseWheel;
    public bool IsRegistered { get; private set; }


    public void Register()
    {
      // The guard keeps a repeated Register from attaching the handler twice.
      if (IsRegistered) return;
      IsRegistered = true;
      _mouseLowLevelInputProvider.NewInput += OnMouseLowLevelInputData;
    }

    public void Unregister()
    {
      // There is no guard here; removing a handler that is not attached leaves the event
      // unchanged.
      IsRegistered = false;
      _mouseLowLevelInputProvider.NewInput -= OnMouseLowLevelInputData;
    }

    private void OnMouseLowLevelInputData(object sender, RawMouseInputDataEventArgs args)
    {
      bool isInjected = args.RawInput.Header.DeviceHandle == IntPtr.Zero; //Only mouse injection creates messages without video device, see https://support.microsoft.com/en-us/help/10585/windows-handling-duplicate-raw-input-messages

      var mouse = args.RawInput.Data.Mouse;
      const uint injectionSignature = 0x420001;
      // The signature is checked first, so events this module sent count as internal even when
      // their device handle is zero. Only otherwise does a zero handle mean external injection.
      if (mouse.ExtraInformation == injectionSignature) //do not ever do this: hack to see if this module have been sending events.
      {
        if (!_eventSources.HasFlag(EventSourceType.InjectedInternally))
          return;
      }
      else if (isInjected)
      {
        if (!_eventSources.HasFlag(EventSourceType.InjectedExternally))
          return;
      }
      else
      {
        if (!_eventSources.HasFlag(EventSourceType.Raw))
          return;
      }

      var now = Tobii.Tech.NETCommon.Timing.MonotonicTimestamp.Now();
      // Milliseconds computed from the monotonic clock's raw ticks, passed on beside the timestamp
      // itself.
      long internalTime = (long)TimeSpan.FromTicks(now.RawTicks).TotalMilliseconds;
      // Events carry the current cursor position, not one built from the raw deltas.
      var pos = _cursorPositionManager.CurrentPosition;
      if (!pos.HasValue)
        return;

      if (mouse.Buttons > 0)
      {
        // A wheel report raises a wheel event and then still goes through move handling. Button
        // handling returns true only for flag values that match none of the ten single
        // transitions. That ends processing with no event at all, motion included.
        if (mouse.ButtonsInfo.ButtonFlags == User32Facade.RawMouse.RI_MOUSE_WHEEL)
        {
          HandleMouseWheelData(mouse, now, internalTime, isInjected, pos.Value);
        }
        else if (HandleMouseButtonData(mouse, internalTime, isInjected, pos.Value))
          return;
      }

      HandleMouseMoveData(mouse, internalTime, isInjected, pos.Value);
    }

    private void HandleMouseWheelData(User32Facade.RawMouse mouse, Tobii.Tech.NETCommon.Timing.MonotonicTimestamp now, long internalTime, bool isInjected, Tobii.Tech.NETCommon.Mathematics.Vector2 pos)
    {
      // Only the direction survives. ButtonData is read as a signed 16-bit value and reduced to
      // -1, 0 or 1; for example, 0xFF88 becomes -120 and then -1.
      var delta = Math.Sign((short)mouse.ButtonsInfo.ButtonData);
      var args = new MouseWheelEventArgs(new MouseWheelData(now, internalTime, isInjected, pos, delta, ScrollDirection.Vertical));
      MouseWheel?.Invoke(this, args);
    }

    private bool HandleMouseButtonData(User32Facade.RawMouse mouse, long internalTime, bool isInjected, Tobii.Tech.NETCommon.Mathematics.Vector2 pos)
    {
      MouseButton button;
      ButtonState state;

      switch (mouse.Buttons)
      {
        case User32Facade.RawMouse.RI_MOUSE_BUTTON_1_DOWN:
        case User32Facade.RawMouse.RI_MOUSE_BUTTON_1_UP:
          {
            button = MouseButton.Primary;
            state = mouse.Buttons == User32Facade.RawMouse.RI_MOUSE_BUTTON_1_DOWN ? ButtonState.Down : ButtonState.Up;
            break;
          }
        case User32Facade.RawMouse.RI_MOUSE_BUTTON_2_DOWN:
        case User32Facade.RawMouse.RI_MOUSE_BUTTON_2_UP:
          {
            button = MouseButton.Secondary;
            state = mouse.Buttons == User32Facade.RawMouse.RI_MOUSE_BUTTON_2_DOWN ? ButtonState.Down : ButtonState.Up;
            break;
          }
        case User32Facade.RawMouse.RI_MOUSE_BUTTON_3_DOWN:
        case User32Facade.RawMouse.RI_MOUSE_BUTTON_3_UP:
          {
            button = MouseButton.Middle;
            state = mouse.Buttons == User32Facade.RawMouse.RI_MOUSE_BUTTON_3_DOWN ? ButtonState.Down : ButtonState.Up;
            break;
          }
        case User32Facade.RawMouse.RI_MOUSE_BUTTON_4_DOWN:
        case User32Facade.RawMouse.RI_MOUSE_BUTTON_4_UP:
          {
            button = MouseButton.XButton1;
            state = mouse.Buttons == User32Facade.RawMouse.RI_MOUSE_BUTTON_4_DOWN ? ButtonState.Down : ButtonState.Up;
            break;
          }
        case User32Facade.RawMouse.RI_MOUSE_BUTTON_5_DOWN:
        case User32Facade.RawMouse.RI_MOUSE_BUTTON_5_UP:
          {
            button = MouseButton.XButton2;
            state = mouse.Buttons == User32Facade.RawMouse.RI_MOUSE_BUTTON_5_DOWN ? ButtonState.Down : ButtonState.Up;
            break;
          }
        default:
          {
            return true;
          }
      }

      // This is an actual button event
      var args = new MouseButtonEventArgs(new Tobii.Tech.NETCommon.Input.Mouse.MouseButtonData(Tobii.Tech.NETCommon.Timing.MonotonicTimestamp.Now(), internalTime, isInjected, pos, button, state));
      // MouseDown is raised first. A double click follows when the same button was released no
      // more than 500 ms earlier, for example a release at 1000 ms and a press at 1400 ms. Zeroing
      // _lastMouseUp keeps a later press from pairing with that same release.
      if (state == ButtonState.Down)
      {
        MouseDown?.Invoke(this, args);
        if (button == _lastMouseUpButton && _timestamper.GetTimestampMs() - _lastMouseUp <= 500)
        {
          _lastMouseUp = 0;
          _doubleClicked = true;
          MouseDoubleClick?.Invoke(this, args);
        }
      }
      else
      {
        MouseUp?.Invoke(this, args);
        // The release that ends a double click starts no new one, so a third quick press is a
        // single click.
        _lastMouseUp = _doubleClicked ? 0 : _timestamper.GetTimestampMs();
        _doubleClicked = false;
        // Storing the button means a press of a different button never pairs with this release.
        _lastMouseUpButton = button;
      }

      return false;
    }

    private void HandleMouseMoveData(User32Facade.RawMouse mouse, long internalTime, bool isInjected, Tobii.Tech.NETCommon.Mathematics.Vector2 pos)
    {
      // Moves are reported only for non-zero deltas and at most once per 12 ms. Deltas from
      // skipped reports are dropped, not added up. For example, after an event at 100 ms, a report
      // at 110 ms is discarded and one at 113 ms is sent with only its own delta.
      if (mouse.LastX != 0 || mouse.LastY != 0)
      {
        if (_timestamper.GetTimestampMs() - _lastMouseMove > 12d)
        {
          _lastMouseMove = _timestamper.GetTimestampMs();
          var args = new MouseMoveEventArgs(new Tobii.Tech.NETCommon.Input.Mouse.MouseMoveData(Tobii.Tech.NETCommon.Timing.MonotonicTimestamp.Now(), internalTime, isInjected, pos, new Tobii.Tech.NETCommon.Mathematics.Vector2(mouse.LastX, mouse.LastY)));
          MouseMove?.Invoke(this, args);
        }
      }
    }
  }
}
