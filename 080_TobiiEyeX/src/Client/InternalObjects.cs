/*
 * Manages GC handles for passing managed objects to native calls and exposes mask data.
 * ScopedGCHandle allocates a normal or pinned handle and frees it on disposal. Pin and
 * Pin<TObject> always pin and add typed access. Their implicit nint conversion lets a using-scoped
 * pin be passed where an address is expected. Mask reads its dimensions and bytes through
 * GetMaskData.
 */
namespace Tobii.EyeX.Client
{
    using System;
    using System.Runtime.InteropServices;
    using Tobii.EyeX.Client.Interop;
    using Tobii.EyeX.Framework;

    internal class ScopedGCHandle : DisposableBase
    {
        private System.Runtime.InteropServices.GCHandle _handle;
        public object Object { get; private set; }

        public nint Address
        {
            get
            {
                // AddrOfPinnedObject throws for a Normal handle, so Address only works on
                // instances built with pin set to true.
                return _handle.AddrOfPinnedObject();
            }
        }

        public ScopedGCHandle(object obj, bool pin)
        {
            _handle = System.Runtime.InteropServices.GCHandle.Alloc(obj, pin ? System.Runtime.InteropServices.GCHandleType.Pinned : System.Runtime.InteropServices.GCHandleType.Normal);
            Object = obj;
        }

        protected override void DisposeManagedResources()
        {
            // Guards Free, which throws when the handle is no longer allocated, so a second
            // dispose does not fail.
            if (_handle.IsAllocated)
            {
                _handle.Free();
            }
            base.DisposeManagedResources();
        }

        public static implicit operator nint(ScopedGCHandle pin)
        {
            return pin.Address;
        }
    }

    internal class Pin : ScopedGCHandle
    {
        public Pin(object obj) : base(obj, true)
        {
        }

        public static Pin<TObject> Create<TObject>(TObject obj)
        {
            return new Pin<TObject>(obj);
        }
    }

    internal class Pin<TObject> : Pin
    {
        internal Pin(TObject obj) : base(obj)
        {
        }

        /// <summary>
        /// Hides the untyped Object with a cast back to the type given at creation.
        /// </summary>
        public new TObject Object
        {
            get
            {
                return (TObject)base.Object;
            }
        }
    }

    public class Mask : InteractionObject<Mask>
    {
        public Mask(Context context, nint hInteractor) : base(context, hInteractor, true)
        {
        }

        public int ColumnCount
        {
            get
            {
                int columnCount, rowCount;
                var bufferSize = 0;
                // A zero pointer with size 0 fetches only the dimensions; the byte count written
                // back is ignored here.
                InteropHelper.Validate(Tobii.EyeX.Client.Interop.EyeX.GetMaskData(this, out columnCount, out rowCount, System.IntPtr.Zero, ref bufferSize));
                return columnCount;
            }
        }

        public int RowCount
        {
            get
            {
                int columnCount, rowCount;
                var bufferSize = 0;
                InteropHelper.Validate(Tobii.EyeX.Client.Interop.EyeX.GetMaskData(this, out columnCount, out rowCount, System.IntPtr.Zero, ref bufferSize));
                return rowCount;
            }
        }

        public byte[] Data
        {
            get
            {
                int columnCount, rowCount;
                var bufferSize = 0;
                InteropHelper.Validate(Tobii.EyeX.Client.Interop.EyeX.GetMaskData(this, out columnCount, out rowCount, System.IntPtr.Zero, ref bufferSize));
                // Uses two calls: the first reports the byte count, and the second fills a pinned
                // array of that size. A zero count skips pinning and returns an empty array.
                if (bufferSize == 0)
                {
                    return new byte[0];
                }
                var data = new byte[bufferSize];
                using (var pin = Pin.Create(data))
                {
                    InteropHelper.Validate(Tobii.EyeX.Client.Interop.EyeX.GetMaskData(this, out columnCount, out rowCount, pin, ref bufferSize));
                }
                return data;
            }
        }
    }
}
