/*
 * Lets a caller install a HookHandler on a HandleIdHook: SetHook wraps the handler in a
 * HookWrapper and gives HookWrapperBase both the handler and a setter that takes and returns
 * IntPtr.
 */
using System;

namespace Tobii.Interaction.Client.Interop.Hooks
{
    public class AddSnapshotWindowIdHookHelper : HandleIdHook
    {
        public class HookWrapper : HookWrapperBase<HookHandler>
        {
            public HookWrapper(HookHandler hook, Func<IntPtr, IntPtr> setHook)
                : base(hook, setHook)
            {
            }
        }

        public HookWrapper SetHook(HookHandler hook)
        {
            return new HookWrapper(hook, SetHook);
        }
    }
}
