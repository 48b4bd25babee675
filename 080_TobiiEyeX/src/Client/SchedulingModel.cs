/*
 * Bundles a scheduling mode with Cdecl job-scheduling and release callbacks plus an opaque user
 * parameter.
 */
namespace Tobii.EyeX.Client
{
    using System;
    using Tobii.EyeX.Client.Interop;
    using Tobii.EyeX.Framework;

    public struct SchedulingModel
    {
        public SchedulingMode Mode;
        public Tobii.EyeX.Client.Interop.ScheduleJobCallback ScheduleJob;
        public Tobii.EyeX.Client.Interop.ReleaseCallback DeleteModel;
        public nint UserParam;
    }
}
