/*
 * Polls GetAsyncKeyState to tell whether the left or right mouse button is down right now; its
 * high-order bit (0x8000) is set while the key is down.
 */
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Foundation.Input.Mouse
{
  public class MouseButtonsStateProvider : IMouseButtonsStateProvider
  {
    private readonly User32Facade _user32;
    public MouseButtonsStateProvider(User32Facade user32)
    {
      _user32 = user32;
    }

    public bool IsLeftButtonHeld()
    {
      return (_user32.GetAsyncKeyState((int)System.Windows.Forms.Keys.LButton) & 0x8000) != 0;
    }

    public bool IsRightButtonHeld()
    {
      return (_user32.GetAsyncKeyState((int)System.Windows.Forms.Keys.RButton) & 0x8000) != 0;
    }

    public bool ButtonIsHeld()
    {
      return IsLeftButtonHeld() || IsRightButtonHeld();
    }
  }
}
