/*
 * Holds a GC handle on an object for as long as the wrapper lives and frees it on disposal. It can
 * optionally pin the object so that Address gives a stable pointer to its data.
 */
using System;
using System.Runtime.InteropServices;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Common.Utils
{
    public class ScopedGCHandle : DisposableBase
    {
        public ScopedGCHandle(object obj, bool pin)
        {
            // Pinning throws ArgumentException for objects whose layout cannot be pinned, such as
            // objects with reference fields.
            _handle = GCHandle.Alloc(obj, pin ? GCHandleType.Pinned : GCHandleType.Normal);
            Object = obj;
        }

        private GCHandle _handle;

        protected override void DisposeManagedResources()
        {
            if (_handle.IsAllocated)
                _handle.Free();

            base.DisposeManagedResources();
        }

        public static implicit operator IntPtr(ScopedGCHandle pin)
        {
            return pin.Address;
        }

        public object Object { get; private set; }

        public IntPtr Address
        {
            // AddrOfPinnedObject throws InvalidOperationException for a handle that is not pinned,
            // so Address and the IntPtr conversion work only when pin was true.
            get { return _handle.AddrOfPinnedObject(); }
        }
    }
}
