using System;
using System.Runtime.InteropServices;

public partial class RenameProfileAsyncHookNative
{
    /// <summary>
    /// The handler is called through cdecl. The two profile names arrive as marshalled strings,
    /// while the context handle, the completion callback and its user parameter stay raw pointers.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int HookHandler(IntPtr contextHandle, string oldProfileName, string newProfileName, IntPtr callback, IntPtr userParam);
}

namespace Tobii.Interaction.Client.Interop.Hooks
{
    /// <summary>
    /// Hooks the asynchronous profile rename using the handler type declared above.
    /// </summary>
    public class RenameProfileAsyncHookHelper : RenameProfileAsyncHookNative
    {
        public HookWrapper SetHook(HookHandler hook)
        {
            // The method group resolves to the inherited IntPtr overload, so this call does not
            // recurse into itself.
            return new HookWrapper(hook, SetHook);
        }

        public class HookWrapper : HookWrapperBase<RenameProfileAsyncHookNative.HookHandler>
        {
            public HookWrapper(RenameProfileAsyncHookNative.HookHandler hook, Func<IntPtr, IntPtr> setHook) : base(hook, setHook) { }
        }
    }
}
