namespace Tobii.EyeX.Interaction.Core
{
  using EyeX.Framework;
  using System.Diagnostics.CodeAnalysis;

  /// <summary>
  /// Receives interaction events either with the interactor itself or, in the sink form, only its
  /// id.
  /// </summary>
  public interface IInteractionEventHandler
  {
    /// <summary>
    /// Handles the event.
    /// </summary>
    /// <param name="interactor">The interactor.</param>
    /// <param name="interactionEvent">The <see cref="IInteractionEvent" /> interaction event.</param>
    /// <returns>if set to <c>true</c> [handled].</returns>
    bool HandleEvent(IInteractor interactor, IInteractionEvent interactionEvent);

    /// <summary>
    /// Handles the event sink.
    /// </summary>
    /// <param name="interactorId">The interactor id.</param>
    /// <param name="interactionEvent">The <see cref="IInteractionEvent" /> interaction event.</param>
    /// <returns>if set to <c>true</c> [handled].</returns>
    bool HandleEventSink([SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "It is an accepted Id term.")] string interactorId, IInteractionEvent interactionEvent);
  }
}
