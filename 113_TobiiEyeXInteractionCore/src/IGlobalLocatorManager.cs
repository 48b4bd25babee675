namespace Tobii.EyeX.Interaction.Core
{
  using EyeX.Framework;

  /// <summary>
  /// Combines several agent locator managers into one locator lookup.
  /// </summary>
  public interface IGlobalLocatorManager : ILocatorFinder
  {
    /// <summary>
    /// Adds the locator manager to make it possible for the to find interactionData for a given hWindow.
    /// </summary>
    /// <param name="agentLocatorManager">The agent locator manager.</param>
    void AddLocatorManager(IAgentLocatorManager agentLocatorManager);

    /// <summary>
    /// Adds the interaction event interceptor.
    /// </summary>
    /// <param name="interceptor">The interceptor.</param>
    /// <param name="priority">The priority.</param>
    void AddInteractionEventInterceptor(IInteractionEventInterceptor interceptor, InteractionEventInterceptorType priority);

    /// <summary>
    /// Removes the interaction event interceptor.
    /// </summary>
    /// <param name="interceptor">The interceptor.</param>
    void RemoveInteractionEventInterceptor(IInteractionEventInterceptor interceptor);

    /// <summary>
    /// Looks up an interactor by id across the added managers.
    /// </summary>
    IInteractor FindInteractor(string interactorId);
  }
}
