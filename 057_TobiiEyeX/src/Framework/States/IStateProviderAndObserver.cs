namespace Tobii.EyeX.Framework.States
{
    /// <summary>
    /// Both provides and observes state; the state manager registers it in both roles.
    /// </summary>
    public interface IStateProviderAndObserver : IStateProvider, IStateObserver
    {
    }
}
