namespace Tobii.EyeX.Common.Windows
{
    /// <summary>
    /// Tells that a window is gone; the id is the window handle as a decimal string.
    /// </summary>
    public delegate void WindowRemovedCallback(string windowId);

    /// <summary>
    /// Tells that a Windows Store (metro) window has disappeared.
    /// </summary>
    public delegate void MetroWindowDisappearedCallback(string windowId);
}
