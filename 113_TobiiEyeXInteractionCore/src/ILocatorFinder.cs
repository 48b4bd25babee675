namespace Tobii.EyeX.Interaction.Core
{
  using EyeX.Client.Foundation;
  using System;

  /// <summary>
  /// Maps a window handle to the locator that finds its interactors.
  /// </summary>
  public interface ILocatorFinder
  {
    /// <summary>
    /// Gets the interactor locator for window.
    /// </summary>
    /// <param name="windowHandle">The window handle.</param>
    /// <returns></returns>
    IInteractorLocator GetLocatorForWindow(IntPtr windowHandle);
  }
}
