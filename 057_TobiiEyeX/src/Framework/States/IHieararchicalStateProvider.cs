namespace Tobii.EyeX.Framework.States
{
    /// <summary>
    /// Interface for hieararchical state provider
    /// </summary>
    public interface IHieararchicalStateProvider : IStateProvider, IStateGetter
    {
        /// <summary>
        /// Add a state provider to this hieararchical provider
        /// </summary>
        /// <param name="provider">State provider that should provide state</param>
        void AddProvider(IStateProvider provider);
    }
}
