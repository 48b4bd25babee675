namespace Tobii.EyeX.Interaction.Core
{
  using EyeX.Framework;
  using System.Diagnostics.CodeAnalysis;

  /// <summary>
  /// Gets pan behaviors either with the interactor or, in the sink form, only its id.
  /// </summary>
  public interface IPanInteractionEventHandler
  {
    /// <summary>
    /// Handles the pan event.
    /// </summary>
    /// <param name="interactor">The interactor.</param>
    /// <param name="behavior">The behavior.</param>
    void HandlePanEvent(IInteractor interactor, IBehavior behavior);

    /// <summary>
    /// Handles the pan event sink.
    /// </summary>
    /// <param name="interactorId">The interactor id.</param>
    /// <param name="behavior">The behavior.</param>
    void HandlePanEventSink([SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "It is an accepted Id term.")] string interactorId, IBehavior behavior);
  }
}
