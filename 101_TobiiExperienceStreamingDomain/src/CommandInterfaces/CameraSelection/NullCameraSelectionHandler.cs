/*
 * Do-nothing handler for when camera selection is unsupported: it is always unavailable,
 * enumerates an empty sequence and rejects every selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Tobii.Experience.Streaming.Domain.CommandInterfaces.CameraSelection
{
    internal class NullCameraSelectionHandler : ICameraSelectionHandler
    {
        public bool Available => false;

        public event EventHandler<bool> AvailableChanged;

        /// <summary>
        /// Returns an already completed task, so awaiting it finishes without waiting.
        /// </summary>
        public Task<IEnumerable<ICamera>> EnumerateCameras()
        {
            return Task.FromResult(Enumerable.Empty<ICamera>());
        }

        public bool SelectCamera(string devicePath)
        {
            return false;
        }
    }
}
