/*
 * Declares the P/Invoke entry points of the native service library and the delegate types it calls
 * back through. Every import uses cdecl, and BestFitMapping is off so that no best-fit ANSI
 * character substitution happens. The library is loaded from a relative path under plugins, which
 * the Windows DLL search resolves at the first call.
 */
using System;
using System.Runtime.InteropServices;

namespace Tobii.EyeXController.Wrapper
{
    internal static class NativeMethods
    {
        private const string TecsPath = @"plugins\Tobii.EyeX.Controller.Service.Library.dll";

        [DllImport(TecsPath, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern IntPtr tsi_get_name();

        [DllImport(TecsPath, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern void tsi_init(ref IntPtr serviceHandle);

        [DllImport(TecsPath, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern void tsi_start_async();

        [DllImport(TecsPath, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern void tsi_stop();

        [DllImport(TecsPath, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern void tsi_receive_message(int messageType, IntPtr messagePayload);

        /// <summary>
        /// The marshaler keeps no reference to the delegate after this returns, so the caller must
        /// keep it alive while native code may still invoke it.
        /// </summary>
        [DllImport(TecsPath, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern void tsi_register_log_message_available_callback(LogMessageCallback callback, IntPtr userData);

        [DllImport(TecsPath, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
        internal static extern void tsi_register_message_available_callback(MessageCallback callback, IntPtr userData);

        /// <summary>
        /// Both callback types match the cdecl convention of the imports and receive the userData
        /// pointer given at registration.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void LogMessageCallback(IntPtr message, IntPtr userData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void MessageCallback(int messageType, IntPtr messagePayload, IntPtr userData);
    }
}
