using System;
using System.Runtime.InteropServices;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.Experience.Streaming.Domain.Streams.VirtualCamera
{
    /// <summary>
    /// A helper class to handle unmanaged memory
    /// </summary>
    public sealed class UnmanagedByteArray : DisposableBase
    {
        /// <summary>
        /// Owns the native block; its size is fixed at creation and never changes.
        /// </summary>
        private class UnmanagedByteArrayImpl : DisposableBase
        {
            public IntPtr Pointer { get; private set; }

            public int DataLength { get; }

            public UnmanagedByteArrayImpl(byte[] data)
            {
                Pointer = Marshal.AllocHGlobal(data.Length);
                DataLength = data.Length;

                Update(data);
            }

            public void Update(byte[] data)
            {
                // The block cannot grow, so data of any other length is rejected rather than
                // copied.
                if (data.Length != DataLength)
                {
                    throw new InvalidOperationException("Data size doesn't match");
                }

                Marshal.Copy(data, 0, Pointer, data.Length);
            }

            public void Release()
            {
                if (Pointer != IntPtr.Zero)
                {
                    try
                    {
                        Marshal.FreeHGlobal(Pointer);
                    }
                    catch (Exception e)
                    {
                        this.LogError("Failed to free the unmanaged buffer", e);
                    }
                }

                // Cleared even if freeing failed, so the block is never freed twice.
                Pointer = IntPtr.Zero;
            }

            protected override void DisposeNativeResources()
            {
                Release();
                base.DisposeNativeResources();
            }
        }

        private readonly object _lock;

        private UnmanagedByteArrayImpl _impl;

        public int DataLength
        {
            get
            {
                lock (_lock)
                {
                    // Reads 0 after dispose.
                    return _impl?.DataLength ?? 0;
                }
            }
        }

        /// <summary>
        /// Allocate memory and copy the - data
        /// </summary>
        /// <param name="data">Data</param>
        public UnmanagedByteArray(byte[] data)
        {
            _lock = new object();
            _impl = new UnmanagedByteArrayImpl(data);
        }

        /// <summary>
        /// Update the data. If the new data doesn't match the allocated memory (length) it will throw an exception
        /// </summary>
        /// <param name="data">Data - length must be the same as original</param>
        public void Update(byte[] data)
        {
            lock (_lock)
            {
                // Does nothing after dispose.
                _impl?.Update(data);
            }
        }

        /// <summary>
        /// Locks the data and invokes the supplied action with a pointer to the current byte array
        /// </summary>
        /// <param name="dataAction">The actions to invoke with the locked data</param>
        public void Invoke(Action<IntPtr> dataAction)
        {
            lock (_lock)
            {
                // After dispose the action is skipped, so callers never get a freed pointer. The
                // lock is held while the action runs, so dispose waits for it to finish.
                var pointer = _impl?.Pointer ?? IntPtr.Zero;
                if (pointer != IntPtr.Zero)
                {
                    dataAction(pointer);
                }
            }
        }

        protected override void DisposeNativeResources()
        {
            lock (_lock)
            {
                _impl?.Release();
                _impl = null;
            }

            base.DisposeNativeResources();
        }
    }
}
