/*
 * Declares lookups that turn a requested name into a log or cache folder path.
 */
namespace Tobii.Tech.NETCommon.UWP
{
    public interface IFilePathUtil
    {
        string GetLogFolderPath(string desiredName);

        string GetCacheFolderPath(string desiredName);
    }
}
