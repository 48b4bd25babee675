/*
 * HandleWrapper with no native release step, where Empty wraps a zero handle for EmptyIfNull.
 */
using System;

namespace Tobii.EyeX.Client
{
    public class TempHandle : HandleWrapper
    {
        public TempHandle(IntPtr handle) : base(handle)
        {
        }

        public static TempHandle Empty()
        {
            return new TempHandle(IntPtr.Zero);
        }
    }
}
