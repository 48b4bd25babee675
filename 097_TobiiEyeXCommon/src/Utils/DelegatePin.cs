/*
 * Keeps a delegate alive while native code may call it through a function pointer. The constructor
 * stores the delegate and takes a normal, unpinned GC handle on it, and disposal frees that
 * handle. Implicit conversions turn a delegate into a DelegatePin, and let a pin be passed
 * wherever an IntPtr or the delegate itself is expected.
 */
using System;
using System.Runtime.InteropServices;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Common.Utils
{
    public class DelegatePin<TDelegate> : DisposableBase
    {
        public DelegatePin(TDelegate @delegate)
        {
            Delegate = @delegate;
            // A normal handle is enough here. It only keeps the delegate from being collected,
            // which is what the function pointer needs.
            _pin = new ScopedGCHandle(@delegate, false);
        }

        private ScopedGCHandle _pin;

        /// <summary>
        /// Each conversion allocates a new handle, so whoever receives the pin has to dispose it.
        /// </summary>
        public static implicit operator DelegatePin<TDelegate>(TDelegate @delegate)
        {
            return new DelegatePin<TDelegate>(@delegate);
        }

        public static implicit operator IntPtr(DelegatePin<TDelegate> DelegatePin)
        {
            return DelegatePin.FunctionPtr;
        }

        public static implicit operator TDelegate(DelegatePin<TDelegate> DelegatePin)
        {
            return DelegatePin.Delegate;
        }

        protected override void DisposeManagedResources()
        {
            if (_pin != null)
            {
                _pin.Dispose();
                _pin = null;
            }

            base.DisposeManagedResources();
        }

        public TDelegate Delegate { get; private set; }

        public IntPtr FunctionPtr
        {
            // The cast goes through object so that the generic TDelegate can reach
            // System.Delegate. If TDelegate is not a delegate type, the cast throws at run time.
            get { return Marshal.GetFunctionPointerForDelegate((System.Delegate)(object)Delegate); }
        }
    }
}
