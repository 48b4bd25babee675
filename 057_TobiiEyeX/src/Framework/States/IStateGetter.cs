using System.Threading.Tasks;

namespace Tobii.EyeX.Framework.States
{
    /// <summary>
    /// Interface for state getters
    /// </summary>
    public interface IStateGetter
    {
        /// <summary>
        /// Gets the part of the state matching the supplied parameters.
        /// A part may contain a section below, matching or above the requested state path.
        /// </summary>
        /// <param name="pathToState">Path that should be matched during exraction.</param>
        /// <returns>State bag containing the requested data.</returns>
        Task<IStateBag> GetState(PropertyPath pathToState);
    }
}
