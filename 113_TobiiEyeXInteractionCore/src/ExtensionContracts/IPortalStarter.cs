namespace Tobii.EyeX.Interaction.Core.ExtensionContracts
{
  /// <summary>
  /// The purpose of this interface is to define the contract of what is expected from an extension portal starter.
  /// This interface shall be implemned by the extension author, if the author wants the sample framework to start the automatically.
  /// </summary>
  public interface IPortalStarter
  {
    /// <summary>
    /// Called by the framework to start the extension's portal automatically.
    /// </summary>
    void StartPortal();
  }
}
