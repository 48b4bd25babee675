namespace Tobii.EyeX.Interaction.Core
{
  using EyeX.Client.Foundation;
  using EyeX.Framework;

  /// <summary>
  /// Finds locators per window from added repositories and routes events through interceptors.
  /// </summary>
  public interface IAgentLocatorManager : ILocatorFinder
  {
    /// <summary>
    /// Adds the given repository to make it possible for the to find interactionData for a given hWindow.
    /// </summary>
    /// <param name="repository">The repository.</param>
    void Add(InteractorRepositoryBase repository);

    /// <summary>
    /// Removes the locator for a given WindowHandle.
    /// </summary>
    /// <param name="windowHandle">The window handle.</param>
    void RemoveForWindowHandle(string windowHandle);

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
    /// Looks up an interactor by id across the added repositories.
    /// </summary>
    IInteractor FindInteractor(string interactorId);
  }
}
