/*
 * Contract over Stream Engine that initialises and terminates the native API, and lists and opens
 * trackers by URI, optionally passing license strings and collecting their validation results.
 */
namespace Tobii.EyeX.EyeTracking
{
    using System;
    using System.Collections.Generic;

    using Tobii.StreamEngine;
    using Tobii.StreamEngine.Net;

    public interface IStreamEngineEyeTrackerFactory
    {
        IEyeTracker Create(Uri uri, string[] license = null, List<tobii_license_validation_result_t> licenseResults = null);

        /// <summary>
        /// LowLevelDeviceManager passes the returned handle to native device enumeration.
        /// </summary>
        IntPtr Init(tobii_custom_log_t log = null);

        List<string> ListEyeTrackers();

        void Terminate();
    }
}
