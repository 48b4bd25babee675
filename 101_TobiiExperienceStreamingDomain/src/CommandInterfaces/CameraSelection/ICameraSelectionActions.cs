/*
 * Camera operations: list the cameras asynchronously, and select one by device path, which returns
 * a success flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tobii.Experience.Streaming.Domain.CommandInterfaces.CameraSelection
{
    public interface ICameraSelectionActions
    {
        Task<IEnumerable<ICamera>> EnumerateCameras();
        bool SelectCamera(string devicePath);
    }
}
