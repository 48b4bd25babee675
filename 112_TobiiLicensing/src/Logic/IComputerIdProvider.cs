/*
 * Exposes a single read-only computer id string for callers to obtain.
 */
namespace Tobii.Licensing.Logic
{
    public interface IComputerIdProvider
    {
        string ComputerId { get; }
    }
}
