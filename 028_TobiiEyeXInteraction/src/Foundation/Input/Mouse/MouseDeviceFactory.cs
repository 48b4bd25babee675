/*
 * Builds raw-input mouse devices that share one low-level input provider, timestamper and cursor
 * position manager. Each Create call returns a new device that delivers nothing until its Register
 * is called.
 */
using Tobii.Tech.NETCommon.Input.Mouse;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Foundation.Input.Mouse
{
  public class MouseDeviceFactory : IMouseFactory
  {
    private readonly IMouseLowLevelInputProvider _mouseLowLevelInputProvider;
    private readonly ITimestamper _timestamper;
    private readonly ICursorPositionManager _cursorPositionManager;

    public MouseDeviceFactory(IMouseLowLevelInputProvider mouseLowLevelInputProvider, ITimestamper timestamper, ICursorPositionManager cursorPositionManager)
    {
      _mouseLowLevelInputProvider = mouseLowLevelInputProvider;
      _timestamper = timestamper;
      _cursorPositionManager = cursorPositionManager;
    }

    /// <summary>
    /// Defaults to raw hardware input only. Passing other or combined EventSourceType flags makes
    /// the device accept injected events as well.
    /// </summary>
    public IMouse Create(EventSourceType eventSourceType = EventSourceType.Raw)
    {
      return new CustomRawInputMouseDevice(eventSourceType, _mouseLowLevelInputProvider, _timestamper, _cursorPositionManager);
    }
  }
}
