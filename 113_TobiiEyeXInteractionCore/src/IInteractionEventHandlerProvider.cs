/*
 * Exposes the interaction event handler that the implementing object supplies.
 */
namespace Tobii.EyeX.Interaction.Core
{
  public interface IInteractionEventHandlerProvider
  {
    IInteractionEventHandler InteractionEventHandler { get; }
  }
}
