using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tobii.Experience.Streaming.Domain.CommandInterfaces.CameraSelection
{
    /// <summary>
    /// Forwards every call to whichever handler was swapped in last, so subscribers keep one stable
    /// event source across swaps.
    /// </summary>
    internal class SwapCameraSelectionHandler : ICameraSelectionHandler
    {
        // This handler can be used to delay the handler creation as the service has to be started before creating the underlying handler.
        // but users of the interface can subscribe to the available changed event and start using the handler as soon as it is available.

        private ICameraSelectionHandler _underlyingHandler;

        /// <summary>
        /// Routes through Swap so the first handler is subscribed the same way later ones are; a
        /// null handler throws in Swap.
        /// </summary>
        public SwapCameraSelectionHandler(ICameraSelectionHandler underlyingHandler)
        {
            Swap(underlyingHandler);
        }

        public bool Available => _underlyingHandler.Available; 
        public event EventHandler<bool> AvailableChanged;

        public Task<IEnumerable<ICamera>> EnumerateCameras()
        {
            return _underlyingHandler.EnumerateCameras();
        }

        public bool SelectCamera(string devicePath)
        {
            return _underlyingHandler.SelectCamera(devicePath);
        }

        /// <summary>
        /// Moves the event subscription to the new handler and raises AvailableChanged only if
        /// availability differs from the old handler's.
        /// </summary>
        public void Swap(ICameraSelectionHandler newHandler)
        {
            // Unsubscribe first, or the old handler's events would still reach our subscribers
            // after the swap.
            if (_underlyingHandler != null)
            {
                _underlyingHandler.AvailableChanged -= OnAvailableChanged;
            }
            // With no previous handler, availability counts as false, so a first handler that is
            // available raises the event.
            var available = _underlyingHandler?.Available ?? false;
            // Read before reassigning, because the comparison needs the old handler's value.
            var handlerAvailableSwitched = available != newHandler.Available;
            _underlyingHandler = newHandler;
            _underlyingHandler.AvailableChanged += OnAvailableChanged;
            if (handlerAvailableSwitched)
            {
                AvailableChanged?.Invoke(this, _underlyingHandler.Available);
            }
        }

        /// <summary>
        /// Re-raised with this as the sender so subscribers never see the underlying handler.
        /// </summary>
        private void OnAvailableChanged(object sender, bool e)
        {
            AvailableChanged?.Invoke(this, e);
        }
    }
}
