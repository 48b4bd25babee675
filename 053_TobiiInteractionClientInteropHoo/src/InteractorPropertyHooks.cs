/*
 * Nine helpers for interactor properties wrap a HookHandler in a HookWrapper. Each SetHook passes
 * the handler and the SetHook method group, which converts to Func<IntPtr, IntPtr>, to
 * HookWrapperBase. Most of them derive from typed property bases (string getter, bool setter, bool
 * getter). Only the Z pair has dedicated bases. Helpers that share a base take the same
 * HookHandler type and differ only in helper and wrapper type.
 */
using System;

namespace Tobii.Interaction.Client.Interop.Hooks
{
    /// <summary>
    /// The id, parent id and window id helpers all derive from GetStringPropertyHook, so one
    /// handler type serves all three.
    /// </summary>
    public class GetInteractorIdHookHelper : GetStringPropertyHook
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

    public class GetInteractorParentIdHookHelper : GetStringPropertyHook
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

    public class GetInteractorWindowIdHookHelper : GetStringPropertyHook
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
    /// Z is the only property here whose setter and getter have their own bases, SetInteractorZHook
    /// and GetInteractorZHook.
    /// </summary>
    public class SetInteractorZHookHelper : SetInteractorZHook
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

    public class GetInteractorZHookHelper : GetInteractorZHook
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
    /// The enabled and deleted setters share SetBoolPropertyHook, and their wrappers differ only by
    /// outer class.
    /// </summary>
    public class SetInteractorEnabledHookHelper : SetBoolPropertyHook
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
    /// The enabled and deleted getters share GetBoolPropertyHook in the same way.
    /// </summary>
    public class GetInteractorEnabledHookHelper : GetBoolPropertyHook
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

    public class SetInteractorDeletedHookHelper : SetBoolPropertyHook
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
    
    public class GetInteractorDeletedHookHelper : GetBoolPropertyHook
    {
        public class HookWrapper : HookWrapperBase<HookHandler>
        {
            public HookWrapper(HookHandler hook, Func<IntPtr, IntPtr> setHook)
                : base(hook, setHook)
            {
            }
        }

        /// <summary>
        /// As in every helper, a fresh wrapper is returned and nothing is kept on the helper.
        /// </summary>
        public HookWrapper SetHook(HookHandler hook)
        {
            return new HookWrapper(hook, SetHook);
        }
    }
}
