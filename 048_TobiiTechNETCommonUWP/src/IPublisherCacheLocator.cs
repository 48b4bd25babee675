/*
 * Declares a lookup that maps a folder name to a publisher cache folder path.
 */
namespace Tobii.Tech.NETCommon.UWP
{
    public interface IPublisherCacheLocator
    {
        string GetPublisherCacheFolderPath(string folderName);
    }
}
