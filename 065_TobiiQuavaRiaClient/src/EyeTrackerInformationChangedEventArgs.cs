using System;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Event args for when any of the eye tracker information parameters have changed
    /// </summary>
    public sealed class EyeTrackerInformationChangedEventArgs : EventArgs
    {
        #region Constructors
        /// <summary>
        /// The info object is kept, and every property reads from it on access, so the properties
        /// reflect that instance, not a snapshot.
        /// </summary>
        internal EyeTrackerInformationChangedEventArgs(EyeTrackerInfo info)
        {
            Info = info;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The serial number of the Eye Tracker.
        /// </summary>
        public string SerialNumber { get { return Info.SerialNumber; } }

        /// <summary>
        /// The user-defined given name/label of the Eye Tracker.
        /// </summary>
        public string FriendlyName { get { return Info.FriendlyName; } }

        /// <summary>
        /// The model name of the Eye Tracker.
        /// </summary>
        public string ProductName { get { return Info.ProductName; } }

        /// <summary>
        /// The current firmware version of the Eye Tracker device.
        /// </summary>
        public string FirmwareVersion { get { return Info.FirmwareVersion; } }

        /// <summary>
        /// Retrieves the maximum distance in millimeters to the head box of the eye tracker.
        /// </summary>
        public double DistanceToNearLimitOfBox { get { return Info.DistanceToNearLimitOfBox; } }

        /// <summary>
        /// Retrieves the maximum distance in millimeters to the head box of the eye tracker. 
        /// </summary>
        public double DistanceToFarLimitOfBox { get { return Info.DistanceToFarLimitOfBox; } }

        /// <summary>
        /// Value indicating if the eye tracker is fixed to the screen; if the device moves together with the screen.
        /// </summary>
        public bool IsFixedToScreen { get { return Info.IsFixedToScreen; } }

        /// <summary>
        /// Retrieves the distance in millimeters between the user's eyes and the eye tracker.
        /// </summary>
        public double DynamicMinDistance { get { return Info.DynamicMinDistance; } }

        /// <summary>
        /// This must be non-null, because every public property dereferences it.
        /// </summary>
        private EyeTrackerInfo Info { get; set; }
        #endregion
    }
}
