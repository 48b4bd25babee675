/*
 * Occluder that also records a mirrored root window handle and a clip rectangle, so other code can
 * single these out by type and read the extra data. The first constructor uses the occluder bounds
 * as the clip rectangle; the second takes a separate one.
 */
namespace Tobii.EyeX.Interaction.Core.Interactors
{
    using System;
    using System.Diagnostics;

    using Tobii.Tech.NETCommon.Mathematics;

    /// <summary>
    ///     Derive occluders that don't do any kind of "if (otherInteractor is ZoomClickOccluder)"-stuff from the base Occluder class.
    /// </summary>
    [DebuggerDisplay("Id:{Id} ParentId:{ParentId} Z:{Z} MirroredRootWindowHandle:{MirroredRootWindowHandle}")]
    public class ZoomClickOccluder : Occluder
    {
        public ZoomClickOccluder(IntPtr rootWindowHandle, string parentId, Rectangle occluderBounds, int z, IntPtr mirroredRootWindowHandle) : base(rootWindowHandle, parentId, occluderBounds, z)
        {
            MirroredRootWindowHandle = mirroredRootWindowHandle;
            ClipBounds = occluderBounds;
        }

        public ZoomClickOccluder(IntPtr rootWindowHandle, string parentId, Rectangle occluderBounds, int z, IntPtr mirroredRootWindowHandle, Rectangle clipBounds) : base(rootWindowHandle, parentId, occluderBounds, z)
        {
            MirroredRootWindowHandle = mirroredRootWindowHandle;
            ClipBounds = clipBounds;
        }
        /// <summary>
        /// Both properties are set only in the constructors and stay fixed afterwards.
        /// </summary>
        public IntPtr MirroredRootWindowHandle { get; private set; }
        public Rectangle ClipBounds { get; private set; }
    }
}
