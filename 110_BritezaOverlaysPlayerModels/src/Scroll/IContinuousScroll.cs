using System;

namespace Briteza.Overlays.Player.Models.Scroll
{
    public enum ScrollDirection
    {
        /// <summary>
        /// None is the value for no active scroll direction.
        /// </summary>
        None,
        Up,
        Down,
        Left,
        Right
    }

    /// <summary>
    /// Handler for scrolling that needs to be performed by the user maintaining focus until scrolling page needs to be performed.
    /// </summary>
    internal interface IContinuousScroll : IDisposable
    {
        /// <summary>
        /// Gets whether the scrolling operation is currently active.
        /// </summary>
        bool IsScrolling { get; }

        /// <summary>
        /// Initiate scroll operation in the specified direction.
        /// </summary>
        /// <param name="direction">Direction to scroll (e.g. Up or Right).</param>
        void Start(ScrollDirection direction);

        /// <summary>
        /// Stop active scroll operation.
        /// </summary>
        void Stop();

        /// <summary>
        /// Determine if scrolling in a particular direction.
        /// </summary>
        /// <param name="scrollDirection">Direction to scroll (e.g. Up or Right).</param>
        bool IsScrollingInDirections(ScrollDirection scrollDirection);
    }
}
