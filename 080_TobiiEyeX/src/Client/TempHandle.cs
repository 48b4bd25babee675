/*
 * Wraps a raw nint as a HandleWrapper; Empty returns one around the zero pointer.
 */
namespace Tobii.EyeX.Client
{
    public class TempHandle : HandleWrapper
    {
        public TempHandle(nint handle) : base(handle)
        {
        }

        public static TempHandle Empty()
        {
            return new TempHandle(System.IntPtr.Zero);
        }
    }
}
