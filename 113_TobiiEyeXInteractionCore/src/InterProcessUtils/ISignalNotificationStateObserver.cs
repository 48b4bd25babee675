/*
 * Exposes an event that carries the kind of notification another application signalled.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.InterProcessUtils
{
  public interface ISignalNotificationStateObserver
  {
    event EventHandler<SignalledNotificationType> SignalledNotification;
  }
}
