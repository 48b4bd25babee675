using Tobii.Experience.Logging;

namespace Tobii.Tech.NETCommon.UWP
{
    /// <summary>
    /// What the app's packaging gives it: settings storage, cache and log folders, toasts and its
    /// versions. A store app has them from its package; a standalone executable from local files.
    /// </summary>
    public interface IApplicationPackaging : IApplicationStorage, IPublisherCacheLocator, IFilePathUtil, IToastManager,
        IStoreVersionProvider, IAssemblyVersionProvider
    {
    }
}
