/*
 * Puts camera enumeration and selection behind an availability flag fixed at construction, and
 * forwards to the wrapped actions only when it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Tobii.Experience.Streaming.Domain.CommandInterfaces.CameraSelection
{
    internal class CameraSelectionHandler : ICameraSelectionHandler
    {
        private readonly ICameraSelectionActions _actions;

        public CameraSelectionHandler(ICameraSelectionActions cameraSelectionActions, bool isAvailable)
        {
            _actions = cameraSelectionActions;
            Available = isAvailable;
        }

        public bool Available { get; }
        public event EventHandler<bool> AvailableChanged;

        public async Task<IEnumerable<ICamera>> EnumerateCameras()
        {
            // When unavailable it returns an empty sequence rather than null, so callers can
            // enumerate the result directly.
            if (!Available)
                return Enumerable.Empty<ICamera>();

            return await _actions.EnumerateCameras();
        }

        public bool SelectCamera(string devicePath)
        {
            // A false result here means the handler is unavailable, which callers cannot tell
            // apart from the actions rejecting the path.
            if (!Available)
                return false;

            return _actions.SelectCamera(devicePath);
        }
    }
}
