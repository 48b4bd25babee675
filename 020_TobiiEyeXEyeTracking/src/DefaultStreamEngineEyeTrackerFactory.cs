/*
 * Adapts the static Stream Engine EyeTrackerFactory to the IStreamEngineEyeTrackerFactory
 * interface. Callers can depend on the interface, while Init, ListEyeTrackers, Create and
 * Terminate all act on the one process-wide factory state, whichever instance is used.
 */
using System;
using System.Collections.Generic;
using Tobii.StreamEngine;
using Tobii.StreamEngine.Net;

namespace Tobii.EyeX.EyeTracking
{
    public class DefaultStreamEngineEyeTrackerFactory : IStreamEngineEyeTrackerFactory
    {
        public static readonly DefaultStreamEngineEyeTrackerFactory Instance = new DefaultStreamEngineEyeTrackerFactory();

        public IEyeTracker Create(Uri uri, string[] license = null, List<tobii_license_validation_result_t> licenseResults = null)
        {
            // The URI is passed as its original string, exactly as it was given.
            var device = EyeTrackerFactory.Create(uri.OriginalString, license, licenseResults);
            // Only the first license result is checked, and only when the caller passed a
            // non-empty list; with a null or empty list no check is made here.
            if (licenseResults != null
                && licenseResults.Count > 0
                && licenseResults[0] != tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_OK)
            {
                throw new Exception("Invalid Stream Engine license: " + licenseResults[0] + ". Ensure release build is signed with Tobii AB certificate and that license is valid.");
            }

            return device;
        }

        /// <summary>
        /// Returns the API context handle that the static factory holds once Init has run.
        /// </summary>
        public IntPtr Init(tobii_custom_log_t log = null)
        {
            EyeTrackerFactory.Init(log);
            return EyeTrackerFactory.ApiContext;
        }

        public List<string> ListEyeTrackers()
        {
            return EyeTrackerFactory.ListEyeTrackers();
        }

        public void Terminate()
        {
            EyeTrackerFactory.Terminate();
        }
    }
}
