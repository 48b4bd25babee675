namespace Tobii.EyeX.Framework.States.Components
{
    /// <summary>
    /// A provider that is active from its registration on; among providers of a path the highest rank wins.
    /// </summary>
    public interface IRankedResourceComponent : IStateProvider, IRankedStateComponent
    {
    }
}
