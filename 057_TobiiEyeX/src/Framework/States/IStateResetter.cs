using System.Threading.Tasks;

namespace Tobii.EyeX.Framework.States
{
    /// <summary>
    /// An interface for handling state resets.
    /// </summary>
    public interface IStateResetter
    {
        /// <summary>
        /// Initiates a forward to all non store observers of the latest reported state for the supplied path.
        /// </summary>
        /// <param name="path">Path to forward latest state of</param>
        Task ForwardStateToNonStoreObservers(PropertyPath path);
    }
}
