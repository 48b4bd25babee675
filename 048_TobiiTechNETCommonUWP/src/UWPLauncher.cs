/*
 * Thin static wrappers that await Windows.System.Launcher calls to open a URI or a file, or to
 * query URI support. The WinRT async operations are exposed as Tasks, results pass through
 * unchanged, and exceptions reach the caller.
 */
using System;
using System.Threading.Tasks;
using Windows.System;
using Windows.Storage;
using System.Runtime.InteropServices.WindowsRuntime;

namespace Tobii.Tech.NETCommon.UWP
{
    public static class UWPLauncher
    {
        public static async Task<bool> LaunchUriAsync(Uri uri)
        {
            return await Launcher.LaunchUriAsync(uri);
        }

        public static async Task<bool> LaunchFileAsync(IStorageFile file)
        {
            return await Launcher.LaunchFileAsync(file);
        }

        public static async Task<LaunchQuerySupportStatus> QueryUriSupportAsync(Uri uri, LaunchQuerySupportType launchQuerySupportType)
        {
            return await Launcher.QueryUriSupportAsync(uri, launchQuerySupportType);
        }
    }
}
