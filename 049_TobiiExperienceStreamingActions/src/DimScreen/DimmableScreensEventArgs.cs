/*
 * Describes a change in the set of dimmable screens: the screens present now and the ones that
 * dropped out, both set once through the constructor.
 */
using System;
using System.Collections.Generic;
using Tobii.Experience.Streaming.Domain.Actions;

namespace Tobii.Experience.Streaming.Actions.DimScreen
{
  public class DimmableScreensEventArgs : EventArgs
  {
    public IReadOnlyList<IDimmableScreen> Screens { get; private set; }
    public IReadOnlyList<IDimmableScreen> DeactivatedScreens { get; private set; }

    public DimmableScreensEventArgs(IReadOnlyList<IDimmableScreen> screens, IReadOnlyList<IDimmableScreen> deactivatedScreens)
    {
      Screens = screens;
      DeactivatedScreens = deactivatedScreens;
    }
  }
}
