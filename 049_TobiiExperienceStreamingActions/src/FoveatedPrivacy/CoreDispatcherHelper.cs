/*
 * Creates a DispatcherQueue bound to the calling thread by calling into coremessaging.dll, and
 * keeps the returned controller. Composition objects need a dispatcher queue on their thread, so
 * this must run on the thread that later creates the Compositor, and before that Compositor is
 * created.
 */
using System;
using System.Runtime.InteropServices;

namespace Tobii.Experience.Streaming.Actions.FoveatedPrivacy
{
    public class CoreDispatcherHelper : ICoreDispatcherHelper
    {
        /// <summary>
        /// Values match the native apartment-type constants passed to
        /// CreateDispatcherQueueController.
        /// </summary>
        internal enum DISPATCHERQUEUE_THREAD_APARTMENTTYPE
        {
            DQTAT_COM_NONE = 0,
            DQTAT_COM_ASTA = 1,
            DQTAT_COM_STA = 2
        }

        internal enum DISPATCHERQUEUE_THREAD_TYPE
        {
            DQTYPE_THREAD_DEDICATED = 1,
            DQTYPE_THREAD_CURRENT = 2,
        }

        /// <summary>
        /// Layout mirrors the native options struct; the enum fields marshal as 4-byte integers.
        /// </summary>
        internal struct DispatcherQueueOptions
        {
            public int dwSize;
            [MarshalAs(UnmanagedType.I4)]
            public DISPATCHERQUEUE_THREAD_TYPE threadType;
            [MarshalAs(UnmanagedType.I4)]
            public DISPATCHERQUEUE_THREAD_APARTMENTTYPE apartmentType;
        }

        [DllImport("coremessaging.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr CreateDispatcherQueueController(
            [In] DispatcherQueueOptions options,
            [MarshalAs(UnmanagedType.IUnknown), Out] out Object dispatcherQueueController);

        /// <summary>
        /// Holds the controller so it stays referenced for the life of this helper.
        /// </summary>
        private object dispatcherQueue;

        public void InitializeCoreDispatcher()
        {
            dispatcherQueue = DoInitializeCoreDispatcher();
        }

        private object DoInitializeCoreDispatcher()
        {
            // CURRENT binds the queue to this thread instead of starting a new one; dwSize must
            // equal the marshalled size of the struct for the native call to accept it.
            var options = new DispatcherQueueOptions
            {
                apartmentType = DISPATCHERQUEUE_THREAD_APARTMENTTYPE.DQTAT_COM_STA,
                threadType = DISPATCHERQUEUE_THREAD_TYPE.DQTYPE_THREAD_CURRENT,
                dwSize = Marshal.SizeOf(typeof(DispatcherQueueOptions))

            };

            Object dispatcherQueueController = null;

            CreateDispatcherQueueController(
                options,
                out dispatcherQueueController);

            return dispatcherQueueController;
        }
    }
}
