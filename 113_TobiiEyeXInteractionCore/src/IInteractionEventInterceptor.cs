namespace Tobii.EyeX.Interaction.Core
{
  using EyeX.Framework;

  /// <summary>
  /// May take an event before normal handling; returning true marks it consumed.
  /// </summary>
  public interface IInteractionEventInterceptor
  {
    /// <summary>
    /// Consumes the specified <see cref="IInteractionEvent"/> interaction event.
    /// </summary>
    /// <param name="interactionEvent">The <see cref="IInteractionEvent"/> interaction event.</param>
    /// <returns><c>true</c> if the interactionEvent is consumed; <c>false</c> if not.</returns>
    bool Consume(IInteractionEvent interactionEvent);
  }
}
