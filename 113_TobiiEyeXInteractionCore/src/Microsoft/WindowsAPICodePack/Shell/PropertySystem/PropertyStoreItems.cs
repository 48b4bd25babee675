/*
 * Declares an empty abstract base class with no members.
 */
namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    public abstract class PropertyStoreItems
    {
    }
}
