/*
 * Turns availability and readiness messages from a stream into a three-level capability state and
 * reports each change through CapabilityChanged. The constructor subscribes to the readiness
 * publisher when one is given, and only otherwise to the availability publisher, so at most one
 * feed drives the state. The finalizer detaches from both. Each Send stores the two flags and
 * calls Update, which derives State from them.
 */
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling
{
    internal class StreamCapability : IStreamCapability,
        IReceiver<Availability>,
        IReceiver<Readiness>
    {
        private readonly IAvailabilityStream _availabilityStream;
        private readonly IReadinessStream _readinessStream;

        public StreamCapability(StreamType streamType, 
            IAvailabilityStream availabilityStream = null, 
            IReadinessStream readinessStream = null)
        {
            StreamType = streamType;
            this._availabilityStream = availabilityStream;
            this._readinessStream = readinessStream;

            if (this._readinessStream != null)
            {
                this._readinessStream.ReadinessPublisher.Attach(this);
            }
            else
            {
                this._availabilityStream?.AvailabilityPublisher.Attach(this);
            }
        }
        
        public StreamType StreamType { get; }

        public CapabilityState State
        {
            get => _state;
            private set
            {
                // Repeated messages with the same outcome raise no event.
                if(value == _state) return;
                
                _state = value;
                this.CapabilityChanged?.Invoke(this, _state);
            }
        }

        private void Update()
        {
            // Availability is checked first, so an unavailable stream reports NotAvailable
            // whatever its readiness flag says.
            if (_isAvailable == false)
            {
                State = CapabilityState.NotAvailable;
                return;
            }

            if (_isReady == false)
            {
                State = CapabilityState.AvailableButNotReadyToUse;
                return;
            }

            State = CapabilityState.ReadyToUse;
        }

        public System.Threading.Tasks.Task Send(Availability message)
        {
            _isAvailable = message.Available;
            // Availability messages carry no readiness, so an available stream counts as ready:
            // true gives ReadyToUse and false gives NotAvailable.
            _isReady = true;
            Update();

            return System.Threading.Tasks.Task.CompletedTask;
        }
        
        public System.Threading.Tasks.Task Send(Readiness message)
        {
            _isAvailable = message.Availability.Available;
            _isReady = message.IsReady;
            Update();

            return System.Threading.Tasks.Task.CompletedTask;
        }

        ~StreamCapability()
        {
            this._availabilityStream?.AvailabilityPublisher.Detach(this);
            this._readinessStream?.ReadinessPublisher.Detach(this);
        }
        
        public event System.EventHandler<CapabilityState> CapabilityChanged;

        /// <summary>
        /// Holds the enum's default value until the first message; no event fires if the first
        /// derived state equals it.
        /// </summary>
        private CapabilityState _state;
        private bool _isAvailable;
        private bool _isReady;
    }
}
