using System;

namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    /// <summary>
    /// Manager providing the necessary nuts and bolts to support drag and drops.
    /// </summary>
    public interface IDragAndDropManager : IDisposable
    {
        #region Events
        /// <summary>
        /// Event reporting whenever true dragging has started.
        /// </summary>
        /// <remarks>
        /// True dragging is defined as holding the mouse down for a short while, triggering this
        /// event, and then moving the mouse.
        /// </remarks>
        event EventHandler IsDraggingChanged;
        #endregion

        /// <summary>
        /// Is the OS currently performing a drag or drop action?
        /// </summary>
        bool IsDragging { get; }
    }
}
