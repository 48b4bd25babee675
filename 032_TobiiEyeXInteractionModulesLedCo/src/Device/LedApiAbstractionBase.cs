/*
 * Base for vendor LED back ends. It holds the vendor ID and update interval and routes update
 * requests through a Throttler that calls the subclass's Update. Invalidate only raises a flag.
 * RequestUpdate starts the throttler only while that flag is set, then clears it. Disposal calls
 * the subclass's Release, whether it comes from Dispose or from the finalizer.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Interaction.Modules.LedControl.Internal;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Device
{
    internal abstract class LedApiAbstractionBase : ILedApiAbstraction, IInvalidatable
    {
        /// <summary>
        /// As a hint, this negative value is clamped to a zero interval by the constructor, and the
        /// setter then accepts any interval of -1 ms or more.
        /// </summary>
        public static readonly TimeSpan UpdateIntervalDirect = TimeSpan.FromMilliseconds(-1);
        private static readonly TimeSpan Epsilon = TimeSpan.FromMilliseconds(1);

        private TimeSpan _updateInterval;
        private readonly Throttler _throttler;
        private bool _disposed;

        protected LedApiAbstractionBase(TimeSpan updateIntervalHint, ushort vendorId)
        {
            VendorId = vendorId;
            UpdateIntervalHint = updateIntervalHint;
            // The setter runs here before _throttler is assigned, which is why the setter uses a
            // null-conditional call.
            UpdateInterval = updateIntervalHint > TimeSpan.Zero ? updateIntervalHint : TimeSpan.Zero;
            _throttler = new Throttler(Update, UpdateInterval);
        }

        public abstract bool IsSupported();

        public abstract void Initialize(LedControlConfiguration configuration, IDeviceDiscovery deviceDiscoveryProvider);

        public abstract bool IsInitialized { get; }

        public abstract void Release();

        protected abstract bool Update();

        public ushort VendorId { get; }

        public TimeSpan UpdateIntervalHint { get; }

        public TimeSpan UpdateInterval
        {
            get { return _updateInterval; }
            set
            {
                // For example, a device with a 50 ms hint rejects an interval of 20 ms.
                if (value < UpdateIntervalHint)
                {
                    throw new ArgumentException($"Invalid UpdateInterval: {value}. Must greater or equal to UpdateIntervalHint={UpdateIntervalHint} for this device");
                }
                // Intervals under 1 ms collapse to zero. For example, 0.5 ms becomes
                // TimeSpan.Zero.
                _updateInterval = value < Epsilon ? TimeSpan.Zero : value;
                _throttler?.SetInterval(_updateInterval);
            }
        }

        public abstract IReadOnlyList<ILedDevice> Devices { get; }

        /// <summary>
        /// On the finalizer path (disposing false) the throttler is left alone, because managed
        /// objects may already be finalized. Release runs on both paths.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            
            if (disposing)
            {
                // Release managed resources
                _throttler?.Dispose();
            }

            // Release unmanaged resources
            Release();
            
            // The flag makes any second Dispose call return at once, so Release runs once.
            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~LedApiAbstractionBase()
        {
            Dispose(false);
        }

        public bool RequestUpdate()
        {
            // With nothing invalidated, no update is scheduled. The method returns true on every
            // path.
            if (!Invalidated)
            {
                return true;
            }

            _throttler?.Invoke();
            Invalidated = false;
            return true;
        }

        public bool Invalidated { get; private set; }

        public void Invalidate()
        {
            Invalidated = true;
        }
    }
}
