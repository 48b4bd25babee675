using System;

namespace Briteza.Shared.Common.Screen
{
    /// <inheritdoc />
    public class ScreenChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructs all fields of the <see cref="ScreenChangedEventArgs"/> object.
        /// </summary>
        public ScreenChangedEventArgs(IScreen screen)
        {
            // The screen is stored as given; null is not rejected here.
            Screen = screen;
        }

        /// <summary>
        /// The screen that changed.
        /// </summary>
        public IScreen Screen { get; set; }
    }
}
