/*
 * Carries the failure type to FailedActionReceived subscribers; SetHandled marks it handled once,
 * and nothing clears Handled again.
 */
using System;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Interaction.Foundation {
  public class FailedActionBehaviorEventArgs : EventArgs {
    public FailedActionType FailedActionType { get; private set; }

    public bool Handled { get; private set; }

    public void SetHandled() {
      Handled = true;
    }
    
    public FailedActionBehaviorEventArgs(FailedActionType failedActionType) {
      FailedActionType = failedActionType;
    }
  }
}
