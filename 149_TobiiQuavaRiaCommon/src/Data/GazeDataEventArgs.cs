namespace Tobii.QuavaRia.Common.Data
{
    using System;

    /// <summary>
    /// Information about a gaze position.
    /// </summary>
    public class GazeDataEventArgs : EventArgs
    {
        /// <summary>
        /// Holds a gaze data item.
        /// </summary>
        private readonly IGazeDataItem _item;

        /// <summary>
        /// Initializes a new instance of the <see cref="GazeDataEventArgs"/> class.
        /// </summary>
        /// <param name="item">A gaze data item</param>
        public GazeDataEventArgs(IGazeDataItem item)
        {
            // Stored as given with no null check, so Data returns null if the event was raised
            // with a null item.
            _item = item;
        }

        /// <summary>
        /// Gets the data that the eventargs holds.
        /// </summary>
        public IGazeDataItem Data
        {
            get
            {
                // Returns the same item reference that was passed in.
                return _item;
            }
        }
    }
}
