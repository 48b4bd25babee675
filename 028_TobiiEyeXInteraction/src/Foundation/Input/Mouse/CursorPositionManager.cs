/*
 * Reads and moves the system cursor through an accessor and remembers one position to return to.
 * MoveTo's restore mode decides what is saved before moving, and Restore moves back and then
 * forgets it. Every move sets a flag, so the next CurrentPosition read can wait briefly for the
 * injected move to show up.
 */
using System.Threading;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Foundation.Input.Mouse
{
  public class CursorPositionManager : ICursorPositionManager
  {
    private readonly ICursorPositionAccessor _cursorPositionProvider;
    private static readonly Vector2? Empty = null;
    private Vector2? _latestCursorPosition;
    private bool _injectedRecently = false;

    public CursorPositionManager(ICursorPositionAccessor cursorPositionProvider)
    {
      _cursorPositionProvider = cursorPositionProvider;
    }

    public Vector2? RestorePosition { get; private set; }

    public Vector2? CurrentPosition
    {
      get
      {
        var cursorPosition = _cursorPositionProvider.GetCursorPosition();
        // Only the first read after a move gets this check. If that read still equals the
        // previously read position, it reads once more after 1 ms. The flag is cleared either way.
        if (_injectedRecently)
        {
          _injectedRecently = false;
          if (_latestCursorPosition == cursorPosition)
          {
            Thread.Sleep(1); //Ugly hack that will only happen when trying to check cursor position immediately after injecting a mouse event.
            cursorPosition = _cursorPositionProvider.GetCursorPosition();
          }
        }
        _latestCursorPosition = cursorPosition;
        return cursorPosition;
      }
    }

    public Vector2 NormalizeToVirtualDesktop(Vector2 pixelPosition)
    {
      return _cursorPositionProvider.NormalizeToVirtualDesktop(pixelPosition);
    }

    public void MoveTo(Vector2 screenPixel, CursorPositionRestore restore = CursorPositionRestore.Clear)
    {
      switch (restore)
      {
        case CursorPositionRestore.Clear:
          RestorePosition = Empty;
          break;
        case CursorPositionRestore.Set:
          RestorePosition = CurrentPosition;
          break;
        // TrySet keeps a position that is already saved, so after a chain of moves Restore returns
        // to where the first one started. Set always overwrites, possibly with null when no
        // position can be read.
        case CursorPositionRestore.TrySet:
          if (!RestorePosition.HasValue)
            RestorePosition = CurrentPosition;
          break;
      }

      SetCursorPosition(screenPixel);
    }

    public void Restore()
    {
      if (!RestorePosition.HasValue)
        return;

      SetCursorPosition(RestorePosition.Value);
      // Clearing after moving back makes a second Restore do nothing.
      ClearRestorePosition();
    }

    public void ClearRestorePosition()
    {
      RestorePosition = Empty;
    }

    private void SetCursorPosition(Vector2 screenPixel)
    {
      _injectedRecently = true;
      _cursorPositionProvider.SetCursorPosition(screenPixel);
    }
  }
}
