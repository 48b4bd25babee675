namespace Tobii.EyeX.Interaction.Core.Presence
{
  using EyeX.Client;
  using System;

  public interface IPresenceManager
  {
    /// <summary>
    ///   Event that occurs when a user's presence has been confirmed, changed or lost.
    /// </summary>
    event EventHandler<UserPresentEventArgs> IsPresentChanged;

    /// <summary>
    ///   Gets whether a user is present in front of the screen or not.
    /// </summary>
    /// <since>1.0</since>
    bool? IsPresent { get; }
  }
}
