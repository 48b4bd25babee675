/*
 * Kind of change made to a user profile: added, removed or modified.
 */
namespace Tobii.QuavaRia.Common.Data
{
    public enum UserProfileChangeType
    {
        Added,
        Removed,
        Modified
    }
}
