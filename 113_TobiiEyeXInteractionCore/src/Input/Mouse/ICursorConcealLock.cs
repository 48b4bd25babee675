/*
 * Represents a held lock that its owner gives up by calling ReleaseLock.
 */
namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
  public interface ICursorConcealLock
  {
    void ReleaseLock();
  }
}
