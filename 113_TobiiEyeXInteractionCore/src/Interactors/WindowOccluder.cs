using System;
using System.Diagnostics;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.Interaction;
using Tobii.Tech.NETCommon.Mathematics;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.EyeX.Interaction.Foundation.Interactors
{ 
    /// <summary>
    /// Occluding rectangle for a window. Its own Id is a throwaway counter value; grouping is by
    /// WindowId.
    /// </summary>
    [DebuggerDisplay("ParentId:{ParentId} Z:{Z} MirroredRootWindowHandle:{MirroredRootWindowHandle}")]
    public class WindowOccluder: Interactor
    {
        private static volatile int _idCounter;

        /// <summary>
        /// Without explicit clip bounds, the occluder bounds are also used as the clip bounds.
        /// </summary>
        public WindowOccluder(IntPtr rootWindowHandle, string parentId, Rectangle occluderBounds, double z, IntPtr mirroredRootWindowHandle) 
            : this (rootWindowHandle, parentId, occluderBounds, z, mirroredRootWindowHandle, occluderBounds )
        {
        }

        public WindowOccluder(IntPtr rootWindowHandle, string parentId, Rectangle occluderBounds, double z,
            IntPtr mirroredRootWindowHandle, Rectangle clipBounds)
            : base($"Unused{_idCounter++}" /* Id doesn't (and shouldn't) matter */)
        {
            RootWindowHandle = rootWindowHandle;
            // This is an id for an InteractorGroup and should be constructed in a way that is likely to be unique
            // Using MirroredRootWindowHandle.ToString() is a hack around how explorer.exe windows are handled in
            // EyeXInteractionClient. Otherwise all Windows 10 taskbars would be merged into one InteractorGroup which
            // causes the occluders to dissapear
            // This WindowId have very important implications for the builders logic in EyeXInteractionClient so please
            // modify with great caution!
            WindowId = mirroredRootWindowHandle.ToString();
            ParentId = parentId;
            OccluderBounds = occluderBounds;
            Z = z;
            MirroredRootWindowHandle = mirroredRootWindowHandle;
            ClipBounds = clipBounds;
        }

        public IntPtr MirroredRootWindowHandle { get; private set; }
        public Rectangle ClipBounds { get; private set; }
        public IntPtr RootWindowHandle { get; private set; }

        /// <summary>
        /// Reports OccluderBounds, not ClipBounds.
        /// </summary>
        public override Tobii.Tech.NETCommon.Mathematics.Rectangle GetBounds() {
            return OccluderBounds.ToEyeXRect();
        }

        public Rectangle OccluderBounds { get; private set; }
    }
}
