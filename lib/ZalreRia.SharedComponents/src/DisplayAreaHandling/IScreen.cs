namespace ZalreRia.SharedComponents.DisplayAreaHandling
{
    using System.Drawing;

    /// <summary>
    /// A display of the computer.
    /// </summary>
    public interface IScreen
    {
        string DeviceName { get; }

        /// <summary>
        /// The display's bounds on the desktop, in pixels.
        /// </summary>
        Rectangle Bounds { get; }
    }
}
