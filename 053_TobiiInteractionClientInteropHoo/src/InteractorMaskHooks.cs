/*
 * Three mask helpers wrap a HookHandler in a HookWrapper. Only the create helper has a
 * mask-specific base; removal and lookup reuse general handle hooks.
 */
using System;


namespace Tobii.Interaction.Client.Interop.Hooks
{
    public class CreateMaskHookHelper : CreateMaskHook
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

    /// <summary>
    /// Built on DeleteHandleHook, the same base as the bounds deletion helpers.
    /// </summary>
    public class RemoveMaskHookHelper : DeleteHandleHook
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

    /// <summary>
    /// Built on GetHandleHook, which GetInteractorBoundsHookHelper shares.
    /// </summary>
    public class GetMaskHookHelper : GetHandleHook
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
