using System.Threading.Tasks;

namespace Tobii.EyeX.Framework.States
{
    /// <summary>
    /// Interface for state setters.
    /// </summary>
    public interface IStateSetter
    {
        /// <summary>
        /// Set the supplied state.
        /// The state setter is responsible for extracting the path and value from the contents of the supplied state bag.
        /// </summary>
        /// <param name="stateBag">The state to set in a state bag, to transfer any additional information.</param>
        /// <returns>Asynchronous task</returns>
        Task SetState(IStateBag stateBag);
    }
}
