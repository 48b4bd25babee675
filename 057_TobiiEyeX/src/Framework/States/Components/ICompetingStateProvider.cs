namespace Tobii.EyeX.Framework.States.Components
{
    /// <summary>
    /// A competing component that provides state for its paths once the component manager has chosen it.
    /// </summary>
    public interface ICompetingStateProvider : ICompetingStateComponent, IStateProvider
    {
    }
}
