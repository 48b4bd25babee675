namespace Tobii.EyeX.Interaction.Core.InterProcessUtils
{
  /// <summary>
  /// Defines the types of application notifications that may be signalled
  /// by a secondary application. To listen to these events,
  /// use the <see cref="ISignalNotificationStateObserver"/> interface.
  /// </summary>
  public enum SignalledNotificationType
  {
    /// <summary>Request to undim the screen.</summary>
    UnDimScreen,
    /// <summary>Request to turn on the screen.</summary>
    TurnOnScreen,
  }
}
