/*
 * Bundles log targets, a Cdecl log callback, a release callback and an opaque user parameter.
 */
namespace Tobii.EyeX.Client
{
    using System;
    using Tobii.EyeX.Client.Interop;
    using Tobii.EyeX.Framework;

    public struct LoggingModel
    {
        public LogTarget Targets;
        public Tobii.EyeX.Client.Interop.LogCallback Log;
        public Tobii.EyeX.Client.Interop.ReleaseCallback DeleteModel;
        public nint UserParam;
    }
}
