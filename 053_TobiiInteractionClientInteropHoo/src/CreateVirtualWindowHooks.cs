/*
 * Three helpers, one for each virtual-window hook base, turn a HookHandler into a HookWrapper.
 * SetHook passes the handler and its own method group SetHook to the wrapper. That method group
 * has to convert to Func<IntPtr, IntPtr>, so it resolves to a base overload that takes and returns
 * IntPtr, never to the HookHandler overload. The wrappers add no logic; they forward both
 * arguments to HookWrapperBase unchanged.
 */
using System;

namespace Tobii.Interaction.Client.Interop.Hooks
{
    public class GenerateVirtualWindowIdHookHelper : GenerateVirtualWindowIdHook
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

    public class CreateZLinkedVirtualWindowHookHelper : CreateZLinkedVirtualWindowHook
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

    public class CreateFreeFloatingVirtualWindowHookHelper : CreateFreeFloatingVirtualWindowHook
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
