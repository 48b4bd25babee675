namespace Tobii.EyeX.Interaction.Core.ClientAbstractions
{
  using EyeX.Client;
  using EyeX.Framework;
  using System.Threading.Tasks;

  /// <summary>
  /// Sends action commands and completes with the returned interaction object.
  /// </summary>
  public interface ICommandSender
  {
    /// <summary>
    /// Sends an action command of the given type.
    /// </summary>
    /// <param name="actionType">The action type.</param>
    Task<InteractionObject> SendActionCommandAsync(ActionType actionType);
  }
}
