/*
 * Forwards pause and resume to a replaceable IPauseResumeDeviceHandler.
 */
using System;

namespace Tobii.Experience.Streaming.Domain.CommandInterfaces.PauseResumeDevice
{
    internal class SwapPauseResumeDeviceHandler : IPauseResumeDeviceHandler
    {
        private IPauseResumeDeviceHandler _underlyingHandler;
        public bool Available => _underlyingHandler.Available;
        public event EventHandler<bool> AvailableChanged;

        public SwapPauseResumeDeviceHandler(IPauseResumeDeviceHandler underlyingHandler)
        {
            Swap(underlyingHandler);
        }

        public void PauseDevice()
        {
            _underlyingHandler.PauseDevice();
        }

        public void ResumeDevice()
        {
            _underlyingHandler.ResumeDevice();
        }

        /// <summary>
        /// Availability is compared before and after the replacement, with a missing old handler
        /// counting as unavailable. The new handler's own AvailableChanged is not subscribed, so
        /// only a swap raises this wrapper's event. Example: swapping the null handler for the real
        /// one raises AvailableChanged(true).
        /// </summary>
        public void Swap(IPauseResumeDeviceHandler underlyingHandler)
        {
            var wasAvailable = _underlyingHandler?.Available ?? false;
            _underlyingHandler = underlyingHandler;
            if (wasAvailable != _underlyingHandler.Available)
            {
                AvailableChanged?.Invoke(this, Available);
            }
        }
    }
}
