/*
 * Declares the cdecl HookHandler delegate for GetHeadPoseDataEventParams in the global partial
 * base class. It also adds a helper that pairs such a handler with the inherited pointer-based
 * SetHook inside a HookWrapper.
 */
using System;
using System.Runtime.InteropServices;

public partial class GetHeadPoseDataEventParamsHookNative
{
    /// <summary>
    /// Native code invokes this with cdecl and passes the behavior handle and the event-parameter
    /// pointer raw. The handler's int result is returned to that native caller.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int HookHandler(IntPtr behaviorHandle, IntPtr eventParams);
}

namespace Tobii.Interaction.Client.Interop.Hooks
{
    public class GetHeadPoseDataEventParamsHookHelper : GetHeadPoseDataEventParamsHookNative
    {
        public HookWrapper SetHook(HookHandler hook)
        {
            return new HookWrapper(hook, SetHook);
        }

        public class HookWrapper : HookWrapperBase<GetHeadPoseDataEventParamsHookNative.HookHandler>
        {
            public HookWrapper(GetHeadPoseDataEventParamsHookNative.HookHandler hook, Func<IntPtr, IntPtr> setHook) : base(hook, setHook) { }
        }
    }
}
