namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// An agent that takes queries and interaction events and publishes updated interactors.
    /// </summary>
    public interface IInteractionAgent : IQueryTarget, IInteractionEventTarget, IInteractorProvider
    {
    }
}
