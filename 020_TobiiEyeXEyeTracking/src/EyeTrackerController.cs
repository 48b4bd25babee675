/*
 * Wraps a configurable eye tracker device. The constructor subscribes to its gaze, presence,
 * notification, display id and head pose events, and each handler converts or forwards that data
 * to receivers set through Configure or to this class's own events. Gaze samples get timestamps
 * forced upward when they would not increase, eye positions mapped through a matrix built by
 * CalculateTransformationMatrix, and an eye configuration narrowed by the selection from
 * SetTrackedEyes. The device's blocking event loop runs on a background thread started by
 * RunEventLoopThread, and Dispose unhooks the handlers, breaks and joins that loop, then disposes
 * the device.
 */
namespace Tobii.EyeX.EyeTracking
{
    using System;
    using System.Threading;
    using Common;
    using Tobii.Tech.NETCommon.Mathematics;
    using Config;
    using StreamEngine;
    using Tobii.EyeX.Common.PropertyBag;
    using Vector3 = Tobii.Tech.NETCommon.Mathematics.Vector3;
    using System.Linq;

    using Tobii.Experience.Logging.Abstractions;
    using Tobii.EyeX.Common.Extensions;
    using Tobii.Tech.NETCommon.ClrExtensions;

    internal sealed class EyeTrackerController : IEyeTrackerController
    {
        /// <summary>
        /// Multiplier that turns the device's microsecond timestamps into the milliseconds stored
        /// in EyeInfoData.
        /// </summary>
        private const double MilliSecondsPerMicroSecond = 0.001;

        /// <summary>
        /// Amount in microseconds added to a gaze timestamp that is not later than the previous
        /// one; see Tracker_GazeData.
        /// </summary>
        private const long MinimumGazeDataTimestampOffsetMicroSecs = 100;

        /// <summary>
        /// Selection from SetTrackedEyes, read by GetAggregatedEyeConfiguration for every gaze
        /// sample.
        /// </summary>
        private TrackedEyes _trackedEyes;

        private EventHandler<EyeDataEventArgs> _gazeDataReceiver;

        private EventHandler<RawPresenceDataEventArgs> _rawPresenceDataReceiver;

        private EventHandler<HeadDataEventArgs> _headPoseReceiver;

        /// <summary>
        /// Maps tracker coordinates to display-relative coordinates; built by
        /// CalculateTransformationMatrix and applied to every valid eye position.
        /// </summary>
        private Matrix _transformationMatrix;

        private Size _screenSizeMilimiters;

        /// <summary>
        /// Microsecond timestamp of the last gaze sample passed on, starting at zero, used to keep
        /// delivered timestamps increasing.
        /// </summary>
        private long _latestGazeDataTimestamp;

        private Thread _eventLoopThread;

        /// <summary>
        /// True from just before the loop thread starts until RunEventLoop returns or throws;
        /// Dispose only breaks and joins the loop while it is set.
        /// </summary>
        private bool _eventLoopRunning;

        /// <summary>
        /// Throws ArgumentNullException for a null device. Handlers are attached here, before
        /// Configure, so samples can arrive while the receiver fields are still null; the gaze and
        /// presence handlers skip a null receiver.
        /// </summary>
        public EyeTrackerController(IConfigurableEyeTracker device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            this.Tracker = device;
            this.Tracker.GazeData += this.Tracker_GazeData;
            this.Tracker.PresenceData += this.Tracker_PresenceData;
            this.Tracker.NotificationData += this.Tracker_NotificationData;
            this.Tracker.DisplayIdData += this.TrackerOnDisplayIdData;
            this.Tracker.HeadPoseData += this.Tracker_HeadPose;
        }

        public event EventHandler<TrackerErrorEventArgs> EventLoopError;

        public event EventHandler<NotificationEventArgs> NotificationReceived;

        public event EventHandler<string> DisplayIdReceived;

        /// <summary>
        /// Replaces all three receivers at once; passing null for the gaze or presence receiver
        /// makes those samples be dropped.
        /// </summary>
        public void Configure(
            EventHandler<EyeDataEventArgs> gazeDataReceiver,
            EventHandler<RawPresenceDataEventArgs> rawPresenceDataReceiver,
            EventHandler<HeadDataEventArgs> headPoseDataReceiver)
        {
            this._gazeDataReceiver = gazeDataReceiver;
            this._rawPresenceDataReceiver = rawPresenceDataReceiver;
            this._headPoseReceiver = headPoseDataReceiver;
        }

        public void Dispose()
        {
            this.LogInfo("Eye tracker controller is disposing...");

            // Tracker is set to null at the end, so a second Dispose call does nothing.
            if (this.Tracker != null)
            {
                this.LogDebug("DisposeEyeTracker.Start");

                // Handlers are removed first, so no device callbacks reach this object while the
                // loop is stopped and the device disposed.
                this.Tracker.NotificationData -= this.Tracker_NotificationData;
                this.Tracker.DisplayIdData -= this.TrackerOnDisplayIdData;
                this.Tracker.PresenceData -= this.Tracker_PresenceData;
                this.Tracker.GazeData -= this.Tracker_GazeData;
                this.Tracker.HeadPoseData -= this.Tracker_HeadPose;

                if (this._eventLoopRunning && this._eventLoopThread != null)
                {
                    // The loop must be broken before Join, otherwise Join waits on a RunEventLoop
                    // call that does not return. The break is repeated while waiting, because a
                    // thread that has only just started clears it when it enters RunEventLoop.
                    do
                    {
                        this.Tracker.BreakEventLoop();
                    }
                    while (!this._eventLoopThread.Join(100));
                    this._eventLoopThread = null;
                }

                this.Tracker.Dispose();
                this.Tracker = null;

                this.LogDebug("DisposeEyeTracker.End");
            }
        }

        public IConfigurableEyeTracker Tracker { get; private set; }

        /// <summary>
        /// Keeps the selection locally for narrowing reported configurations and also sends it to
        /// the device.
        /// </summary>
        public void SetTrackedEyes(TrackedEyes trackedEyes)
        {
            this._trackedEyes = trackedEyes;
            this.Tracker.SetTrackedEyes(trackedEyes);
        }

        /// <summary>
        /// The translation is the negative midpoint of the TopRight–BottomLeft diagonal, which for
        /// a parallelogram is its center, so the display area ends up centered on the origin. The
        /// size from GetSize sets the scale of the x and y axes.
        /// </summary>
        public void CalculateTransformationMatrix(Parallelogram3 displayArea)
        {
            var translation = -(displayArea.TopRight + displayArea.BottomLeft) / 2;
            this._screenSizeMilimiters = displayArea.GetSize();

            this._transformationMatrix = CreateTransformationMatrixFromDisplayArea(
                displayArea,
                translation,
                this._screenSizeMilimiters);
        }

        /// <summary>
        /// Builds a matrix that shifts a tracker-space point by translation and expresses it in
        /// display axes: x scaled so the right edge midpoint lies at half the width, y so the top
        /// edge midpoint lies at half the height, z along the display normal. For example TopLeft
        /// (-250,150,0), TopRight (250,150,0), BottomLeft (-250,-150,0) with size 500 by 300 give
        /// zero translation, axes (1,0,0), (0,1,0), (0,0,1) and an identity inverse.
        /// </summary>
        public static Matrix CreateTransformationMatrixFromDisplayArea(
            Parallelogram3 displayArea,
            Vector3 translation,
            Size screenArea)
        {
            var topLeftScreenPlane = displayArea.TopLeft + translation;
            var topRightScreenPlane = displayArea.TopRight + translation;
            var centerScreenPlane = (topRightScreenPlane + topLeftScreenPlane) / 2;
            // With the center at the origin, the bottom-right corner of a parallelogram is the
            // reflection of the top-left one.
            var bottomRightScreenPlane = -topLeftScreenPlane;
            var middleOfRightEdgeScreenPlane = (topRightScreenPlane + bottomRightScreenPlane) / 2;
            // Normal to the display area; for a rectangle matching screenArea its length equals
            // sgbForZ.Z, so dividing by that gives a unit z axis.
            var sgbForY = Vector3.Cross(middleOfRightEdgeScreenPlane, centerScreenPlane);

            // Device-space counterparts of the two half-axes, half the height on y and half the
            // width on x; their cross product is (0, 0, width*height/4).
            var middleOfBaseScreenDevice = new Vector3(0, screenArea.Height / 2, 0);
            var middleOfRightEdgeScreenDevice = new Vector3(screenArea.Width / 2, 0, 0);
            var sgbForZ = Vector3.Cross(middleOfRightEdgeScreenDevice, middleOfBaseScreenDevice);

            // Each row is the display-space vector for one unit along a device axis, m1 for x, m2
            // for y and m4 for z, so a device point (x, y, z) lies at x*m1 + y*m2 + z*m4.
            var dxdx = middleOfRightEdgeScreenPlane.X / middleOfRightEdgeScreenDevice.X;
            var dxdy = middleOfRightEdgeScreenPlane.Y / middleOfRightEdgeScreenDevice.X;
            var dxdz = middleOfRightEdgeScreenPlane.Z / middleOfRightEdgeScreenDevice.X;
            var dydx = centerScreenPlane.X / middleOfBaseScreenDevice.Y;
            var dydy = centerScreenPlane.Y / middleOfBaseScreenDevice.Y;
            var dydz = centerScreenPlane.Z / middleOfBaseScreenDevice.Y;
            var dzdx = sgbForY.X / sgbForZ.Z;
            var dzdy = sgbForY.Y / sgbForZ.Z;
            var dzdz = sgbForY.Z / sgbForZ.Z;

            var m1 = new Vector3(dxdx, dxdy, dxdz);
            var m2 = new Vector3(dydx, dydy, dydz);
            var m4 = new Vector3(dzdx, dzdy, dzdz);

            // Inverts the matrix with rows m1, m2, m4 by cross products: a display-space point
            // dotted with m5, m6 or m7 and divided by the determinant m8 = m1·(m2×m4) recovers x,
            // y or z.
            var m5 = Vector3.Cross(m2, m4);
            var m6 = Vector3.Cross(m4, m1);
            var m7 = Vector3.Cross(m1, m2);
            var m8 = Vector3.Dot(m1, m5);

            m5 /= m8;
            m6 /= m8;
            m7 /= m8;

            // Translation sits in the fourth row and the inverse axes in the first three columns;
            // Transform reads the product column by column against (x, y, z, 1).
            var translationMatrix = Matrix.Identity;
            translationMatrix.Row4 = new Vector4(translation, 1);

            var screenMatrix = new Matrix
                                   {
                                       Column1 = new Vector4(m5, 0),
                                       Column2 = new Vector4(m6, 0),
                                       Column3 = new Vector4(m7, 0),
                                       Column4 = new Vector4(0, 0, 0, 1)
                                   };

            return translationMatrix * screenMatrix;
        }

        /// <summary>
        /// Takes each matrix column as one output component of the vector times the matrix, then
        /// divides x, y and z by the resulting w and returns w as 1.
        /// </summary>
        public static Vector4 Transform(Matrix transformationMatrix, Vector4 vector)
        {
            var x = Vector4.Dot(transformationMatrix.Column1, vector);
            var y = Vector4.Dot(transformationMatrix.Column2, vector);
            var z = Vector4.Dot(transformationMatrix.Column3, vector);
            var w = Vector4.Dot(transformationMatrix.Column4, vector);
            return new Vector4(x / w, y / w, z / w, 1);
        }

        /// <summary>
        /// Uses only the first three columns and skips the division by w, so it agrees with the
        /// Vector4 overload only when the fourth column yields a w of 1.
        /// </summary>
        public static Vector3 Transform(Matrix transformationMatrix, Vector3 vector)
        {
            var homogenousVector = new Vector4(vector, 1);

            var x = Vector4.Dot(transformationMatrix.Column1, homogenousVector);
            var y = Vector4.Dot(transformationMatrix.Column2, homogenousVector);
            var z = Vector4.Dot(transformationMatrix.Column3, homogenousVector);

            return new Vector3(x, y, z);
        }

        /// <summary>
        /// RunEventLoop blocks, so it runs on its own background thread, which does not keep the
        /// process alive; any exception ends the loop and is reported through EventLoopError
        /// instead of escaping the thread.
        /// </summary>
        public void RunEventLoopThread()
        {
            this._eventLoopThread = new Thread(() =>
            {
                try
                {
                    this.LogInfo("Eye tracking engine event loop started");
                    this.Tracker.RunEventLoop();
                }
                catch (EyeXInternalException ex)
                {
                    this.LogWarning($"An error occurred in the eye tracking engine event loop ({ex.ResultCode})", ex);
                    // Device errors keep their own result code, while any other exception below is
                    // reported as Internal.
                    this.EventLoopError?.Raise(this, new TrackerErrorEventArgs(ex.ResultCode));
                }
                catch (Exception ex)
                {
                    this.LogWarning("An error occurred in the eye tracking engine event loop", ex);
                    this.EventLoopError?.Raise(this, new TrackerErrorEventArgs(EyeXInternalErrorCode.Internal));
                }
                finally
                {
                    // Cleared on every exit path, so Dispose does not try to break or join a loop
                    // that has already ended.
                    this._eventLoopRunning = false;
                }
            });

            // The name holds the managed thread id and the device URI, which tells apart the loop
            // threads of different trackers.
            this._eventLoopThread.Name =
                $"[{this._eventLoopThread.ManagedThreadId}]Eye tracker event loop ({this.Tracker.Uri.OriginalString})";
            this._eventLoopThread.IsBackground = true;
            // Set before the thread starts, so Dispose called right after this still breaks the
            // loop and joins the thread.
            this._eventLoopRunning = true;
            this._eventLoopThread.Start();
        }

        /// <summary>
        /// Converts the device's head pose into HeadInfoData and hands it to the receiver set in
        /// Configure.
        /// </summary>
        private void Tracker_HeadPose(object sender, HeadPoseEventArgs headPoseEventArgs)
        {
            var headInfoData =
                HeadInfoData.CreateFromStreamEngineHeadPoseData(headPoseEventArgs.HeadPoseData);

            this._headPoseReceiver.Invoke(this, new HeadDataEventArgs(headInfoData));
        }

        /// <summary>
        /// Runs on the event loop thread for each gaze sample and builds one EyeInfoData from both
        /// eyes.
        /// </summary>
        private void Tracker_GazeData(object sender, GazeEventArgs e)
        {
            var gazeData = e.GazeData;

            var timestamp = gazeData.timestamp_system_us;
            // A sample whose time is not after the last one gets 100 microseconds added to its own
            // time; for example a repeat of 5000 becomes 5100, later reported as 5.1 ms.
            if (timestamp <= this._latestGazeDataTimestamp)
            {
                timestamp = gazeData.timestamp_system_us + MinimumGazeDataTimestampOffsetMicroSecs;
            }

            this._latestGazeDataTimestamp = timestamp;

            // Gaze point validity alone decides the monocular configuration; eye positions use a
            // separate validity below.
            var monocularConfiguration = EyeInfoDataHelper.CreateEyesConfiguration(gazeData.left.gaze_point_validity, gazeData.right.gaze_point_validity);

            EyeConfiguration positionConfiguration;
            EyeInfo leftEyeInfo;
            EyeInfo rightEyeInfo;

            // Devices with the eyeball center capability report positions from eyeball centers and
            // their validity, others from gaze origins; either way a valid eye's position goes
            // through the display matrix and an invalid one becomes the zero vector.
            if (this.Tracker.IsEyeballCenterCapabilityAvailable)
            {
                positionConfiguration = EyeInfoDataHelper.CreateEyesConfiguration(
                    gazeData.left.eyeball_center_validity,
                    gazeData.right.eyeball_center_validity);

                if (positionConfiguration == EyeConfiguration.Both
                    || positionConfiguration == EyeConfiguration.Left)
                {
                    leftEyeInfo = EyeInfoDataHelper.CreateEyeInfoBasedOnEyeballCenterFrom(
                        gazeData.left,
                        this.TransformVectorThroughMatrix);
                }
                else
                {
                    leftEyeInfo = EyeInfoDataHelper.CreateEyeInfoBasedOnEyeballCenterFrom(
                        gazeData.left,
                        TransfromVectorToZero);
                }

                if (positionConfiguration == EyeConfiguration.Both
                    || positionConfiguration == EyeConfiguration.Right)
                {
                    rightEyeInfo = EyeInfoDataHelper.CreateEyeInfoBasedOnEyeballCenterFrom(
                        gazeData.right,
                        this.TransformVectorThroughMatrix);
                }
                else
                {
                    rightEyeInfo = EyeInfoDataHelper.CreateEyeInfoBasedOnEyeballCenterFrom(
                        gazeData.right,
                        TransfromVectorToZero);
                }
            }
            else
            {
                positionConfiguration = EyeInfoDataHelper.CreateEyesConfiguration(
                    gazeData.left.gaze_origin_validity,
                    gazeData.right.gaze_origin_validity);

                if (positionConfiguration == EyeConfiguration.Both
                    || positionConfiguration == EyeConfiguration.Left)
                {
                    leftEyeInfo = EyeInfoDataHelper.CreateEyeInfoBasedOnGazeOriginFrom(
                        gazeData.left,
                        this.TransformVectorThroughMatrix);
                }
                else
                {
                    leftEyeInfo = EyeInfoDataHelper.CreateEyeInfoBasedOnGazeOriginFrom(
                        gazeData.left,
                        TransfromVectorToZero);
                }

                if (positionConfiguration == EyeConfiguration.Both
                    || positionConfiguration == EyeConfiguration.Right)
                {
                    rightEyeInfo = EyeInfoDataHelper.CreateEyeInfoBasedOnGazeOriginFrom(
                        gazeData.right,
                        this.TransformVectorThroughMatrix);
                }
                else
                {
                    rightEyeInfo = EyeInfoDataHelper.CreateEyeInfoBasedOnGazeOriginFrom(
                        gazeData.right,
                        TransfromVectorToZero);
                }
            }

            // The positional and monocular configurations are passed through unchanged next to the
            // aggregated one, which narrows gaze validity by the tracked-eye selection.
            var eyeInfoData = new EyeInfoData(
                leftEyeInfo,
                rightEyeInfo,
                this.GetAggregatedEyeConfiguration(monocularConfiguration),
                positionConfiguration,
                monocularConfiguration,
                timestamp * MilliSecondsPerMicroSecond);

            this._gazeDataReceiver?.Invoke(this, new EyeDataEventArgs(eyeInfoData));
        }

        /// <summary>
        /// Used for eyes whose position is not valid, so they report the zero vector.
        /// </summary>
        private static Vector3 TransfromVectorToZero(Vector3 ignored)
        {
            return Vector3.Zero;
        }

        /// <summary>
        /// Reads the matrix at call time, so a CalculateTransformationMatrix call takes effect from
        /// the next gaze sample.
        /// </summary>
        private Vector3 TransformVectorThroughMatrix(Vector3 toTransform)
        {
            return Transform(this._transformationMatrix, toTransform);
        }

        /// <summary>
        /// Limits the valid eyes to the selection: with Nearest, Both stays Both and a single eye
        /// stays itself, while with Left or Right only that eye can remain. For example Right with
        /// actual Both gives Right, Right with actual Left gives None, and any selection with
        /// actual None gives None.
        /// </summary>
        private EyeConfiguration GetAggregatedEyeConfiguration(EyeConfiguration actualConfiguration)
        {
            if (this._trackedEyes == TrackedEyes.Nearest && actualConfiguration == EyeConfiguration.Both)
            {
                return EyeConfiguration.Both;
            }

            if (this._trackedEyes == TrackedEyes.Nearest || this._trackedEyes == TrackedEyes.Left)
            {
                if (actualConfiguration == EyeConfiguration.Both || actualConfiguration == EyeConfiguration.Left)
                {
                    return EyeConfiguration.Left;
                }
            }

            if (this._trackedEyes == TrackedEyes.Nearest || this._trackedEyes == TrackedEyes.Right)
            {
                if (actualConfiguration == EyeConfiguration.Both || actualConfiguration == EyeConfiguration.Right)
                {
                    return EyeConfiguration.Right;
                }
            }

            return EyeConfiguration.None;
        }

        /// <summary>
        /// Forwards presence data as is, or drops it when no receiver is set.
        /// </summary>
        private void Tracker_PresenceData(object sender, RawPresenceData rawPresenceData)
        {
            this._rawPresenceDataReceiver?.Invoke(this, new RawPresenceDataEventArgs(rawPresenceData));
        }

        /// <summary>
        /// Notification and display id events are re-raised with the device as sender, unlike gaze
        /// data, which names this controller.
        /// </summary>
        private void Tracker_NotificationData(object sender, NotificationEventArgs notificationEventArgs)
        {
            this.NotificationReceived?.Raise(sender, notificationEventArgs);
        }

        private void TrackerOnDisplayIdData(object sender, string displayId)
        {
            this.DisplayIdReceived?.Raise(sender, displayId);
        }
    }
}
