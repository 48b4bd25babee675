#region Imports

using System.Collections.Generic;
using Briteza.Common.Models.Displays;

#endregion

namespace Briteza.EyeTracking.Configuration.DisplaySetup
{
    /// <summary>
    /// Defines a simple way to carry eye tracker display configuration.
    /// </summary>
    public class DisplayConfiguration
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayConfiguration" /> class.
        /// </summary>
        /// <param name="display">The display.</param>
        /// <param name="eyeTrackerOffsets">The offset from the center of the screen <see cref="Display"/>
        /// to a <see cref="StreamEngine.IStreamEngineEyeTracker"/> specified by their serial numbers, default value is 0 for each axle.</param>
        public DisplayConfiguration(
            Display display,
            Dictionary<string, Offset> eyeTrackerOffsets)
        {
            this.Display = display;
            // A null map becomes an empty one, so EyeTrackerOffsets is never null. A non-null
            // dictionary is kept as given, not copied, so the caller's later changes show here.
            // Keys are matched with the default string comparer, which is case-sensitive.
            this.EyeTrackerOffsets = eyeTrackerOffsets ?? new Dictionary<string, Offset>();
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the physical display.
        /// </summary>
        /// <value>The display.</value>
        public Display Display { get; }

        /// <summary>
        /// Gets the offset from the center of the screen display to a <see cref="StreamEngine.IStreamEngineEyeTracker"/>
        /// specified by their serial numbers, default value is 0 for each axle.
        /// </summary>
        /// <value>The eye tracker display offsets.</value>
        public Dictionary<string, Offset> EyeTrackerOffsets { get; }
        #endregion Properties
    }
}
