/*
 * Declares the cdecl SetProfileCalibrationDataAsync handler delegate in the global partial base
 * class. It also adds a helper that wraps such a handler with the inherited pointer-based SetHook.
 */
using System;
using System.Runtime.InteropServices;
using Tobii.Interaction.Client.Interop.Hooks;

public partial class SetProfileCalibrationDataAsyncHookNative
{
    /// <summary>
    /// Native code calls this with cdecl. The profile name, calibration name and data arrive as
    /// marshalled strings, dataSize as an int, and the remaining arguments as raw pointers.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int HookHandler(IntPtr contextHandle, string profileName, string calibrationName, string calibrationData, int dataSize, IntPtr callback, IntPtr userParam, IntPtr nextHook, IntPtr hookParam);
}

namespace Tobii.Interaction.Client.Interop.Hooks
{
    public class SetProfileCalibrationDataAsyncHookHelper : SetProfileCalibrationDataAsyncHookNative
    {
        public HookWrapper SetHook(HookHandler hook)
        {
            return new HookWrapper(hook, SetHook);
        }

        public class HookWrapper : HookWrapperBase<SetProfileCalibrationDataAsyncHookNative.HookHandler>
        {
            public HookWrapper(SetProfileCalibrationDataAsyncHookNative.HookHandler hook, Func<IntPtr, IntPtr> setHook) : base(hook, setHook) { }
        }
    }
}
