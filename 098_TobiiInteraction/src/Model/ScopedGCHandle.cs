/*
 * Owns one GC handle to an object, either pinned or normal, and frees it on dispose. Address and
 * the IntPtr conversion call AddrOfPinnedObject, which works only on pinned handles.
 */
using System;
using System.Runtime.InteropServices;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.Interaction.Model
{
    internal class ScopedGCHandle : DisposableBase
    {
        private GCHandle _handle;

        public object Object { get; private set; }

        public IntPtr Address
        {
            get { return _handle.AddrOfPinnedObject(); }
        }

        public ScopedGCHandle(object obj, bool pin)
        {
            _handle = GCHandle.Alloc(obj, pin ? GCHandleType.Pinned : GCHandleType.Normal);
            Object = obj;
        }

        protected override void DisposeManagedResources()
        {
            // Free clears the handle held in the field, so this check stops a second dispose from
            // freeing it again.
            if (_handle.IsAllocated)
            {
                _handle.Free();
            }
            base.DisposeManagedResources();
        }

        public static implicit operator IntPtr(ScopedGCHandle pin)
        {
            return pin.Address;
        }
    }

}
