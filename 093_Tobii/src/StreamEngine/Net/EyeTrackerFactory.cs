/*
 * Holds the process-wide API context and creates device wrappers and device lists from it. Init
 * must succeed before Create or the list methods, which all pass ApiContext to native calls.
 * Terminate destroys the context and resets it to zero. Init, Terminate and the native device
 * creation in Create share one lock; the list methods do not take it.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Tobii.StreamEngine.Net
{
    public static class EyeTrackerFactory
    {
        private static readonly object EyeTrackerFactoryLock = new object();

        public static IntPtr ApiContext { get; private set; } = IntPtr.Zero;

        /// <summary>
        /// Without a license the plain create call is used. With one, the extended call receives
        /// both the license strings and licenseResults.
        /// </summary>
        public static IEyeTracker Create(string url, string[] license = null, List<tobii_license_validation_result_t> licenseResults = null)
        {
            IntPtr device;
            lock (EyeTrackerFactoryLock)
            {
                var result = license == null ? 
                                    Interop.tobii_device_create(ApiContext, url, tobii_field_of_use_t.TOBII_FIELD_OF_USE_INTERACTIVE, out device) 
                                    : Interop.tobii_device_create_ex(ApiContext, url, tobii_field_of_use_t.TOBII_FIELD_OF_USE_INTERACTIVE, license, licenseResults, out device);
                if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    // A handle the failed create still returned is destroyed before throwing, so
                    // the caller never receives it.
                    if(device != IntPtr.Zero)
                        Interop.tobii_device_destroy(device);

                    throw new TobiiApiException(result);
                }
            } //Allows multiple threads to create devices in parallel because of bad internal handling

            Thread.Sleep(50); //This is placed here to avoid causing application breaking changes (adding a sleep on destroy would probably not be an issue though)
            // The returned EyeTracker owns the handle and destroys it in Dispose.
            return new EyeTracker(device);
        }

        /// <summary>
        /// A TobiiApiException is rethrown unchanged, and any other exception becomes
        /// TOBII_ERROR_INTERNAL, so callers only ever see TobiiApiException.
        /// </summary>
        public static List<string> ListEyeTrackers()
        {
            List<string> deviceList;
            try
            {
                var result = Interop.tobii_enumerate_local_device_urls(ApiContext, out deviceList);
                if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    throw new TobiiApiException(result);
                }
                return deviceList;
            }
            catch (TobiiApiException)
            {
                throw;
            }
            catch (Exception)
            {
                throw new TobiiApiException(tobii_error_t.TOBII_ERROR_INTERNAL);
            }
        }

        /// <summary>
        /// Same as ListEyeTrackers, with deviceGenerations passed through to the native
        /// enumeration.
        /// </summary>
        public static List<string> ListEyeTrackersEx(uint deviceGenerations)
        {
            List<string> deviceList;
            try
            {
                var result = Interop.tobii_enumerate_local_device_urls_ex(ApiContext, out deviceList, deviceGenerations);
                if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    throw new TobiiApiException(result);
                }
                return deviceList;
            }
            catch (TobiiApiException)
            {
                throw;
            }
            catch (Exception)
            {
                throw new TobiiApiException(tobii_error_t.TOBII_ERROR_INTERNAL);
            }
        }

        public static void Init(tobii_custom_log_t log = null)
        {
            IntPtr apiContext;
            lock (EyeTrackerFactoryLock)
            {
                var result = Interop.tobii_api_create(out apiContext, log);
                if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    throw new TobiiApiException(result);
                }

                // ApiContext is assigned only after success, so a failed Init leaves the earlier
                // value in place.
                ApiContext = apiContext;
            }
        }

        public static void Terminate()
        {
            lock (EyeTrackerFactoryLock)
            {
                var result = Interop.tobii_api_destroy(ApiContext);
                // ApiContext is reset before the result is checked, so it is zero even when
                // Terminate throws.
                ApiContext = IntPtr.Zero;

                if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    throw new TobiiApiException(result);
                }
            }
        }
    }
}
