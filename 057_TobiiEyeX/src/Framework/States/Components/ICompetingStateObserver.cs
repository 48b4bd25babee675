namespace Tobii.EyeX.Framework.States.Components
{
    /// <summary>
    /// A competing component that observes state (".signal." paths) once the component manager has chosen it.
    /// </summary>
    public interface ICompetingStateObserver : ICompetingStateComponent, IStateObserver
    {
    }
}
