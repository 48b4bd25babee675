#region Imports

using System;
using Briteza.Common.Models.Displays;

#endregion

namespace Briteza.EyeTracking.Configuration.DisplaySetup
{
    /// <summary>
    /// Contains the arguments that is used by the <see cref="IDisplaySetup"/> for the
    /// <see cref="IDisplaySetup.DisplayChanged"/>
    /// event source.
    /// </summary>
    public class DisplayChangedEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayChangedEventArgs"/> class.
        /// </summary>
        /// <param name="display">The eye tracker display that triggered the <see cref="IDisplaySetup.DisplayChanged"/>
        /// event.</param>
        public DisplayChangedEventArgs(Display display)
        {
            // May be null. StreamEngineDisplaySetup raises the event with the last applied
            // display, which is null until an Apply has succeeded.
            this.Display = display;
        }
        #endregion Constructors

        /// <summary>
        /// Gets the eye tracker display related to this instance.
        /// </summary>
        /// <value>
        /// The display related to this instance, or <c>null</c> if the display could not be found.
        /// </value>
        public Display Display { get; }
    }
}
