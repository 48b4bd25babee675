/*
 * Carries the state bag that changed to event handlers.
 */
using System;

namespace Tobii.EyeX.Framework.States
{
  public class StateChangedEventArgs : EventArgs
  {
    public StateChangedEventArgs(IStateBag stateBag)
    {
      StateBag = stateBag;
    }

    public IStateBag StateBag { get; private set; }
  }
}
