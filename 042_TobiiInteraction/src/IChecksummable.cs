/*
 * Contract for objects that sum up their current state as one integer checksum.
 */
namespace Tobii.Interaction
{
    public interface IChecksummable
    {
        int GetChecksum();
    }
}
