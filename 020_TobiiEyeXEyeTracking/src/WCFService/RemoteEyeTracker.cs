/*
 * Runs the service side of a WCF duplex eye tracker. A client first calls CreateEyeTracker to
 * capture its callback channel and pick a device URL, then Connect to open the device and report
 * its info. BeginDeviceEventLoop starts a thread that pumps the device's callbacks, and
 * StartTracking subscribes to gaze samples. Each gaze sample, raised on that thread, is converted
 * into the serializable Transferable types and pushed back over the callback channel.
 * StopTracking, EndDeviceEventLoop and Dispose undo these steps, and Connect and the tracking
 * calls return errors as EyeXInternalErrorCode values rather than throwing.
 */
using System;
using System.Linq;
using System.Threading;
using System.Runtime.Serialization;
using System.ServiceModel;
using Tobii.Experience.Logging.Abstractions;
using Tobii.StreamEngine;

namespace Tobii.EyeX.EyeTracking.WCFService
{
    //
    // This serializable object shall not to be confused with the non-serializable Point3D.
    //
    [DataContract]
    public struct TransferablePoint3D
    {
        [DataMember]
        public double X { get; set; }
        [DataMember]
        public double Y { get; set; }
        [DataMember]
        public double Z { get; set; }

        /// <summary>
        /// Narrows each double to float, so precision beyond what a float holds is lost.
        /// </summary>
        public TobiiVector3 ToStreamEngineVector3()
        {
            TobiiVector3 v;
            v.x = (float)X;
            v.y = (float)Y;
            v.z = (float)Z;
            return v;
        }

        /// <summary>
        /// Z is dropped; only X and Y reach the two-component vector.
        /// </summary>
        public TobiiVector2 ToStreamEngineVector2()
        {
            TobiiVector2 v;
            v.x = (float)X;
            v.y = (float)Y;
            return v;
        }

        public static TransferablePoint3D ConvertFrom(TobiiVector3 point)
        {
            return new TransferablePoint3D { X = point.x, Y = point.y, Z = point.z };
        }

        /// <summary>
        /// Z stays at its default of 0, so converting the result back with ToStreamEngineVector3
        /// yields a zero z.
        /// </summary>
        public static TransferablePoint3D ConvertFrom(TobiiVector2 point)
        {
            return new TransferablePoint3D { X = point.x, Y = point.y };
        }

        public override string ToString()
        {
            return string.Format("x: {0}, y: {1}, z: {2}", X, Y, Z);
        }
    }

    /// <summary>
    /// Per-eye sample copied field by field from the stream engine struct; the three validity flags
    /// tell which of the point groups can be relied on.
    /// </summary>
    [DataContract]
    public struct TransferableGazeDataEye
    {
        [DataMember]
        public TransferableValidity GazeOriginValidity { get; set; }
        [DataMember]
        public TransferablePoint3D GazeOriginFromEyeTrackerMm { get; set; }
        [DataMember]
        public TransferablePoint3D GazeOriginInTrackBoxNormalized { get; set; }
        [DataMember]
        public TransferableValidity EyeballCenterValidity { get; set; }
        [DataMember]
        public TransferablePoint3D EyeballCenterFromEyeTrackerMm { get; set; }
        [DataMember]
        public TransferableValidity GazePointValidity { get; set; }
        [DataMember]
        public TransferablePoint3D GazePointFromEyeTrackerMm { get; set; }
        [DataMember]
        public TransferablePoint3D GazePointOnDisplayNormalized { get; set; }

        public static TransferableGazeDataEye ConvertFrom(tobii_gaze_data_eye_t eyeData)
        {
            return new TransferableGazeDataEye
                {
                    GazeOriginValidity = ConvertFromEyeDataValidity(eyeData.gaze_origin_validity),
                    GazeOriginFromEyeTrackerMm = TransferablePoint3D.ConvertFrom(eyeData.gaze_origin_from_eye_tracker_mm_xyz),
                    GazeOriginInTrackBoxNormalized = TransferablePoint3D.ConvertFrom(eyeData.eye_position_in_track_box_normalized_xyz),

                    EyeballCenterValidity = ConvertFromEyeDataValidity(eyeData.eyeball_center_validity),
                    EyeballCenterFromEyeTrackerMm = TransferablePoint3D.ConvertFrom(eyeData.eyeball_center_from_eye_tracker_mm_xyz),

                    GazePointValidity = ConvertFromEyeDataValidity(eyeData.gaze_point_validity),
                    GazePointFromEyeTrackerMm = TransferablePoint3D.ConvertFrom(eyeData.gaze_point_from_eye_tracker_mm_xyz),
                    GazePointOnDisplayNormalized = TransferablePoint3D.ConvertFrom(eyeData.gaze_point_on_display_normalized_xy)
                };
        }

        /// <summary>
        /// Only the invalid and valid values are mapped. Any other value throws
        /// NotImplementedException, which escapes from ConvertFrom and so from the whole gaze data
        /// conversion.
        /// </summary>
        private static TransferableValidity ConvertFromEyeDataValidity(tobii_validity_t validity)
        {
            switch (validity)
            {
                case tobii_validity_t.TOBII_VALIDITY_INVALID:
                    return TransferableValidity.Invalid;
                case tobii_validity_t.TOBII_VALIDITY_VALID:
                    return TransferableValidity.Valid;
                default:
                    throw new NotImplementedException("Unknown validity value: " + validity);
            }
        }
    }

    [DataContract]
    public class TransferableGazeData
    {
        [DataMember]
        public long Timestamp { get; set; }
        [DataMember]
        public TransferableGazeDataEye LeftEye { get; set; }
        [DataMember]
        public TransferableGazeDataEye RightEye { get; set; }

        /// <summary>
        /// Values outside the four listed configurations fall to the default label and report no
        /// eyes tracked.
        /// </summary>
        private static TransferableTrackingStatus EyeConfigurationToTransferableTrackingStatus(
            EyeConfiguration conf)
        {
            switch (conf)
            {
                case EyeConfiguration.Both:
                    return TransferableTrackingStatus.BothEyesTracked;
                case EyeConfiguration.Left:
                    return TransferableTrackingStatus.OnlyLeftEyeTracked;
                case EyeConfiguration.Right:
                    return TransferableTrackingStatus.OnlyRightEyeTracked;
                default:
                case EyeConfiguration.None:
                    return TransferableTrackingStatus.NoEyesTracked;
            }
        }

        /// <summary>
        /// The "probably left" and "probably right" statuses are resolved to that eye. A single eye
        /// of unknown side, like any unlisted status, yields None.
        /// </summary>
        private static EyeConfiguration TransferableTrackingStatusToEyeConfiguration(
            TransferableTrackingStatus conf)
        {
            switch (conf)
            {
                default:
                case TransferableTrackingStatus.NoEyesTracked:
                case TransferableTrackingStatus.OneEyeTrackedUnknownWhich:
                    return EyeConfiguration.None;

                case TransferableTrackingStatus.BothEyesTracked:
                    return EyeConfiguration.Both;

                case TransferableTrackingStatus.OnlyLeftEyeTracked:
                case TransferableTrackingStatus.OneEyeTrackedProbablyLeft:
                    return EyeConfiguration.Left;

                case TransferableTrackingStatus.OneEyeTrackedProbablyRight:
                case TransferableTrackingStatus.OnlyRightEyeTracked:
                    return EyeConfiguration.Right;
            }
        }

        /// <summary>
        /// Timestamp carries the system clock value in microseconds unchanged. Both eyes are always
        /// converted, even when invalid, and their validity flags tell them apart.
        /// </summary>
        public static TransferableGazeData ConvertFrom(tobii_gaze_data_t gazeData)
        {
            return new TransferableGazeData
            {
                Timestamp = gazeData.timestamp_system_us,
                LeftEye = TransferableGazeDataEye.ConvertFrom(gazeData.left),
                RightEye = TransferableGazeDataEye.ConvertFrom(gazeData.right)
            };
        }
    }

    /// <summary>
    /// Reentrant concurrency keeps incoming calls single-threaded but releases the instance while
    /// it calls out, so Connect can call ReportDeviceInfo back into the client during the
    /// operation.
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant)]
    public class RemoteEyeTracker : IRemoteEyeTracker
    {
        /// <summary>
        /// Captured from the operation context in CreateEyeTracker. While it is null, gaze samples
        /// are dropped and device info is not reported.
        /// </summary>
        private IRemoteEyeTrackerCallback _callbackChannel;

        private IEyeTracker _eyeTracker;
        private Thread _thread;

        /// <summary>
        /// Device URL chosen by CreateEyeTracker and read by Connect, so CreateEyeTracker must come
        /// first.
        /// </summary>
        private string _url;
        /// <summary>
        /// Loop flag shared with the event loop thread. True keeps it pumping, and false makes it
        /// exit after the current ProcessCallbacks call.
        /// </summary>
        private bool _processCallbacks;

        public RemoteEyeTracker()
        {
        }

        public void CreateEyeTracker(Uri eyeTrackerUrl)
        {
            // OperationContext.Current is only set inside a WCF operation, so this method must be
            // invoked through the service and not called directly.
            _callbackChannel = OperationContext.Current.GetCallbackChannel<IRemoteEyeTrackerCallback>();
            if (eyeTrackerUrl == null)
            {
                // First() throws InvalidOperationException when no eye tracker is listed, and that
                // exception is not caught here.
                var firstEyeTrackerUrl = EyeTrackerFactory.ListEyeTrackers().First();
                _url = firstEyeTrackerUrl;
            }
            else
            {
                _url = eyeTrackerUrl.OriginalString;
            }

            Console.WriteLine("Created eyetracker at: " + _url);
        }

        public void BeginDeviceEventLoop()
        {
            _thread = CreateAndRunEventLoopThread();
            Console.WriteLine("Started event loop thread");
        }

        public EyeXInternalErrorCode Connect()
        {
            var result = EyeXInternalErrorCode.NoError;

            try
            {
                // Must run before BeginDeviceEventLoop and StartTracking, because both use
                // _eyeTracker. If StartTracking runs first, the null tracker's exception is caught
                // there and returned as UnknownError.
                _eyeTracker = EyeTrackerFactory.Create(_url, null, null);
                Console.WriteLine("Connected to an eyetracker");

                if (_callbackChannel != null)
                {
                    _callbackChannel.ReportDeviceInfo(_eyeTracker.GetDeviceInfo());
                    Console.WriteLine("Reported device information");
                }
            }
            catch (TobiiApiException ex)
            {
                // API failures keep their specific result code; any other exception is reported as
                // UnknownError.
                result = InternalApiHelper.ApiResultToEyeXInternalErrorCode(ex.ResultCode);
                Console.WriteLine("Error during connection: {0}", ex.ResultCode);
                Console.WriteLine("Error during connection: {0}", ex.Message);
            }
            catch (Exception ex)
            {
                result = EyeXInternalErrorCode.UnknownError;

                Console.WriteLine("Error during connection: {0}", ex.Message);
            }

            return result;
        }

        public EyeXInternalErrorCode StartTracking()
        {
            EyeXInternalErrorCode result = EyeXInternalErrorCode.NoError;

            try
            {
                // Subscribing only registers the handler. Samples arrive only while the event loop
                // thread is calling ProcessCallbacks.
                _eyeTracker.GazeData += EyeTrackerOnGazeData;

                Console.WriteLine("Started tracking.");
            }
            catch (TobiiApiException ex)
            {
                result = InternalApiHelper.ApiResultToEyeXInternalErrorCode(ex.ResultCode);
                Console.WriteLine("Error during tracking start: {0}", ex.ResultCode);
                Console.WriteLine("Error during tracking start: {0}", ex.Message);
            }
            catch (Exception ex)
            {
                result = EyeXInternalErrorCode.UnknownError;

                Console.WriteLine("Error during tracking start: {0}", ex.Message);
            }

            return result;
        }

        public EyeXInternalErrorCode StopTracking()
        {
            EyeXInternalErrorCode result = EyeXInternalErrorCode.NoError;

            try
            {
                // Removing the handler stops forwarding, but the event loop keeps running until
                // EndDeviceEventLoop.
                _eyeTracker.GazeData -= EyeTrackerOnGazeData;
                Console.WriteLine("Stopped tracking.");
            }
            catch (TobiiApiException ex)
            {
                result = InternalApiHelper.ApiResultToEyeXInternalErrorCode(ex.ResultCode);
                Console.WriteLine("Error during tracking stop: {0}", ex.ResultCode);
                Console.WriteLine("Error during tracking stop: {0}", ex.Message);
            }
            catch (Exception ex)
            {
                result = EyeXInternalErrorCode.UnknownError;

                Console.WriteLine("Error during tracking stop: {0}", ex.Message);
            }

            return result;
        }

        public void Disconnect()
        {
            // Do nothing.
        }

        public void EndDeviceEventLoop()
        {
            // _thread is null if BeginDeviceEventLoop never ran. Join blocks until the loop sees
            // the cleared flag, which can take up to one ProcessCallbacks call.
            if(_thread != null)
            {
                BreakEventLoop();
                _thread.Join();
            }
        }

        private void BreakEventLoop()
        {
            _processCallbacks = false;
        }

        public void Dispose()
        {
            // The loop is stopped first, so ProcessCallbacks is no longer running on the loop
            // thread when the tracker is disposed. The handler is removed before disposal so no
            // further gaze events reach this instance.
            EndDeviceEventLoop();
            if (_eyeTracker != null)
            {
                _eyeTracker.GazeData -= EyeTrackerOnGazeData;
                _eyeTracker.Dispose();
                _eyeTracker = null;
            }
        }

        /// <summary>
        /// Runs on the event loop thread, inside ProcessCallbacks. A CommunicationException from
        /// the callback channel is logged and swallowed so the loop keeps running; other exceptions
        /// are not caught here.
        /// </summary>
        private void EyeTrackerOnGazeData(ref tobii_gaze_data_t gazeData, IntPtr userData)
        {
            try
            {
                if(_callbackChannel == null)
                {
                    return;
                }
                _callbackChannel.ReportGazeData(TransferableGazeData.ConvertFrom(gazeData));
            }
            catch (CommunicationException ex)
            {
                this.LogWarning("WCF eyetracker on gaze data failed", ex);
            }
        }

        private Thread CreateAndRunEventLoopThread()
        {
            var thread = new Thread(() =>
            {
                try
                {
                    // The flag is set before the thread starts, so a BreakEventLoop call made
                    // before the thread runs is kept.
                    while (_processCallbacks)
                    {
                        var result = tobii_error_t.TOBII_ERROR_NO_ERROR;
                        
                        if (result == tobii_error_t.TOBII_ERROR_NO_ERROR)
                        {
                            // Any non-success result clears the flag and throws, and the catch
                            // below logs the message before the thread ends. The loop must then be
                            // started again with BeginDeviceEventLoop. If Connect has not run,
                            // _eyeTracker is null, and the resulting exception also ends the
                            // thread through the same catch.
                            result = _eyeTracker.ProcessCallbacks();
                            if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
                            {
                                _processCallbacks = false;
                                throw InternalApiHelper.TobiiApiExceptionToEyeXInternalException((new TobiiApiException(result)));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("An error occurred in the eye tracker event loop: " + ex.Message);
                }

                Console.WriteLine("Leaving the event loop.");
            });

            _processCallbacks = true;
            thread.Start();

            return thread;
        }
    }
}
