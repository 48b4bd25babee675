namespace Tobii.EyeX.Interaction.Core.ExtensionContracts
{
  /// <summary>
  /// Defines an interface for extensions that want to listen for external notifications.
  /// </summary>
  public interface IExternalNotificationsListener
  {
    /// <summary>Starts listening for events.</summary>
    void Run();

    /// <summary>Stops listening for events.</summary>
    void Halt();
  }
}
