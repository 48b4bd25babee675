/*
 * Holds a top-level window handle and whether it counts as active. Two instances are equal only
 * when both the handle and Active match, which is how the state holder detects a change.
 */
namespace Tobii.EyeX.Interaction.Core.Win8Concepts
{
  using System;

  public sealed class ExplorerWindow
  {
    public ExplorerWindow() : this(IntPtr.Zero)
    {
    }

    public ExplorerWindow(IntPtr windowHandle, bool active = false)
    {
      WindowHandle = windowHandle;
      Active = active;
    }

    public bool Active { get; set; }

    public IntPtr WindowHandle { get; private set; }

    public override int GetHashCode()
    {
      // The hash mixes the handle, multiplied by 397, with the Active flag, matching the two
      // fields Equals compares.
      return WindowHandle.GetHashCode()*397 ^ Active.GetHashCode();
    }

    public override bool Equals(object obj)
    {
      var window = obj as ExplorerWindow;
      if (window == null) return false;

      if (Active != window.Active) return false;
      return Equals(WindowHandle, window.WindowHandle);
    }
  }
}
