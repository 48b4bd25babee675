/*
 * Groups Cdecl callbacks to create, identify, join and delete threads, plus a release callback and
 * an opaque user parameter. Keep these delegates referenced while native code may call them.
 */
namespace Tobii.EyeX.Client
{
    using System;
    using Tobii.EyeX.Client.Interop;
    using Tobii.EyeX.Framework;

    public struct ThreadingModel
    {
        public Tobii.EyeX.Client.Interop.CreateThreadCallback CreateThread;
        public Tobii.EyeX.Client.Interop.GetCurrentThreadIdCallback GetCurrentThreadId;
        public Tobii.EyeX.Client.Interop.JoinThreadCallback JoinThread;
        public Tobii.EyeX.Client.Interop.DeleteThreadCallback DeleteThread;
        public Tobii.EyeX.Client.Interop.ReleaseCallback DeleteModel;
        public nint UserParam;
    }
}
