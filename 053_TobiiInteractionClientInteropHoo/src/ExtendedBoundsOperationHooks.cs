/*
 * Seven helpers for bounds operations, each derived from a different hook base, wrap a caller's
 * HookHandler so it can be handed to HookWrapperBase. Control runs from a helper's
 * SetHook(HookHandler) into the nested HookWrapper constructor, which forwards the handler and a
 * setter delegate to the base class as they are. The setter is the helper's SetHook method group
 * converted to Func<IntPtr, IntPtr>. It binds to an inherited IntPtr overload on the same helper,
 * not to the overload that builds wrappers.
 */
using System;

namespace Tobii.Interaction.Client.Interop.Hooks
{
    public class GetBoundsTypeHookHelper : GetBoundsTypeHook
    {
        /// <summary>
        /// The constructor is public, so a wrapper can also be built directly with any setter
        /// function instead of going through SetHook.
        /// </summary>
        public class HookWrapper : HookWrapperBase<HookHandler>
        {
            public HookWrapper(HookHandler hook, Func<IntPtr, IntPtr> setHook)
                : base(hook, setHook)
            {
            }
        }

        /// <summary>
        /// A new wrapper is built on every call, so calling twice with the same handler gives two
        /// separate wrappers.
        /// </summary>
        public HookWrapper SetHook(HookHandler hook)
        {
            return new HookWrapper(hook, SetHook);
        }
    }

    public class SetRectangularBoundsDataHookHelper : SetRectangularBoundsDataHook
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
    /// SetRectangularBoundsDataHook and SetRectangularBoundsDataRectHook are separate bases, so
    /// each has its own helper, its own nested wrapper type and its own SetHook overload.
    /// </summary>
    public class SetRectangularBoundsDataRectHookHelper : SetRectangularBoundsDataRectHook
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

    public class GetRectangularBoundsDataHookHelper : GetRectangularBoundsDataHook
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
    /// The getter pair mirrors the setter pair above: the Rect variant has a separate base and a
    /// separate wrapper type.
    /// </summary>
    public class GetRectangularBoundsDataRectHookHelper : GetRectangularBoundsDataRectHook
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

    public class BoundsIntersectHookHelper : BoundsIntersectHook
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
    /// BoundsIntersectRectHook gets its own helper as well, apart from BoundsIntersectHook.
    /// </summary>
    public class BoundsIntersectRectHookHelper : BoundsIntersectRectHook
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
