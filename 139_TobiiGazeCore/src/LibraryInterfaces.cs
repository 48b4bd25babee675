namespace Tobii.Gaze.Core
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Eye tracker core library functions;
    /// one of the two active libraries.
    /// </summary>
    public interface IEyeTrackerCoreLibrary : ITobiiLibrary, IDisposable
    {
        /// <summary>
        /// Return the first connected eye tracker.
        /// </summary>
        /// <returns>The URI of the first connected eye tracker</returns>
        Uri GetConnectedEyeTracker();

        /// <summary>
        /// List the URIs of all connected eye trackers
        /// </summary>
        /// <returns>The URIs of all connected eye trackers</returns>
        IList<Uri> GetConnectedEyeTrackers();

        /// <summary>
        /// List DeviceInfo of only connected USB eye trackers.
        /// </summary>
        /// <returns>The DeviceInfo:s of all connected USB eye trackers</returns>
        [Obsolete("Use GetConnectedEyeTrackers instead.")]
        IEnumerable<DeviceInfo> ListUsbEyeTrackers();
    }

    /// <summary>
    /// Abstracts common functions in the TobiiStream and TobiiGaze libraries.
    /// </summary>
    /// <seealso cref="System.IDisposable"/>
    public interface ITobiiLibrary : IDisposable
    {
        /// <summary>
        /// Returns the version of the loaded native library as text, as distinct from the managed
        /// build constants.
        /// </summary>
        string LibraryVersion();

        /// <summary>
        /// Sets up logging.
        /// </summary>
        /// <param name="fileName">The name of the file where logging output will go.</param>
        /// <param name="logLevel">The log level.</param>
        void SetLogging(string fileName, LogLevel logLevel);
    }
}
