/*
 * Declares one async operation, PokeCameraFeed, that returns no result.
 */
using System.Threading.Tasks;

namespace Tobii.Tech.NETCommon.UWP
{
    public interface IWebCamHelper
    {
        Task PokeCameraFeed();
    }
}
