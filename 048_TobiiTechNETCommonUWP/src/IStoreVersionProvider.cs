/*
 * Declares one method that returns the package version as a string.
 */
namespace Tobii.Tech.NETCommon.UWP
{
    public interface IStoreVersionProvider
    {
        string GetPackageVersion();
    }
}
