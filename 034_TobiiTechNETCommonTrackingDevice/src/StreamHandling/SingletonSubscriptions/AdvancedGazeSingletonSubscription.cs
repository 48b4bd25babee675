/*
 * Turns raw per-eye gaze samples into AdvancedGazeData whose millimetre vectors are expressed in a
 * frame centred on the display. The constructor takes a gaze data subscription from the stream
 * manager. StartSubscription hooks that subscription's Data event, reads the device display area
 * to build _transformationMatrix, and attaches to the display-area publisher so that later Send
 * calls rebuild the matrix. Each sample goes through GazeData, which forces timestamps to rise,
 * chooses per eye between the matrix transform and zero vectors, and hands the result to OnData.
 * EndSubscription detaches from both sources.
 */
using System;
using System.Threading.Tasks;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.DeviceAdapter.Capability;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayArea;
using Tobii.Experience.Streaming.Domain.Streams.Device.Gaze;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.AdvancedGaze;
using Tobii.Tech.NETCommon.TrackingDevice.API.RawGaze;
using Tobii.Tech.NETCommon.TrackingDevice.Extensions;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions;
using Timestamp = Tobii.Experience.Streaming.Domain.Timestamp;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions
{
    internal sealed class AdvancedGazeSingletonSubscription : SingletonStreamSubscriptionBase<AdvancedGazeData>, IReceiver<DisplayArea>
    {
        /// <summary>
        /// Added to the last published timestamp when a sample is not newer. For example, with a
        /// last value of 5000, an incoming 4990 or 5000 is published as 5100.
        /// </summary>
        private const long MinimumGazeDataTimestampOffsetMicroSecs = 100;

        private readonly IGazeDataSubscription _gazeDataSubscription;
        /// <summary>
        /// Holds the timestamp that was published, not the raw one, so a run of stale samples keeps
        /// stepping forward by the offset.
        /// </summary>
        private Timestamp _latestGazeDataTimestamp;
        /// <summary>
        /// Identity until a display area is read, so vectors pass through unchanged before then.
        /// </summary>
        private Matrix _transformationMatrix = Matrix.Identity;
        private IDevices _devices;

        private IDeviceStreams _deviceStreams;
        
        public AdvancedGazeSingletonSubscription(IDeviceStreams deviceStreams, IDevices devices, IStreamManager streamManager)
        : base(deviceStreams, new LatestItemDataHandler<AdvancedGazeData>())
        {
            _deviceStreams = deviceStreams;

            _devices = devices;
            // The as cast gives null when the result is not an IGazeDataSubscription, and adding
            // the handler in StartSubscription would then throw.
            _gazeDataSubscription = streamManager.Subscribe(StreamType.GazeData) as IGazeDataSubscription;
        }

        protected override ResultCode StartSubscription()
        {
            this.LogInfo("Start advanced gaze data stream");
            
            _gazeDataSubscription.Data += GazeData;
            
            var resultCode = _devices.Device.GetDisplayArea(out var displayArea);
            // On failure, that result code is returned without attaching to the display-area
            // publisher, and the matrix keeps its previous value, Identity on first start.
            if (resultCode != ResultCode.Success)
            {
                return resultCode;
            }
            else
            {
                UpdateTransformationMatrix(displayArea);
            }

            // Blocks until the attach completes; from then on, display-area messages arrive
            // through Send.
            _deviceStreams.DisplayArea.Publisher.Attach(this).GetAwaiter().GetResult();

            return ResultCode.Success;
        }

        protected override ResultCode EndSubscription()
        {
            this.LogInfo("End advanced gaze data stream");
            DeviceStreams.DisplayArea.Publisher.Detach(this);
            _gazeDataSubscription.Data -= GazeData;

            return ResultCode.Success;
        }

        /// <summary>
        /// The gaze configuration comes from gaze point validity. The position configuration, which
        /// decides between transform and zeroing, comes from eyeball centre validity on
        /// SixDofTrackbox devices and from gaze origin validity otherwise.
        /// </summary>
        private void GazeData(object sender, GazeData gazeData)
        {
            Timestamp timestamp = gazeData.Timestamp;
            // The new value is the last published timestamp plus the offset, so published
            // timestamps keep increasing.
            if (timestamp <= _latestGazeDataTimestamp)
            {
                timestamp = _latestGazeDataTimestamp + MinimumGazeDataTimestampOffsetMicroSecs;
            }

            _latestGazeDataTimestamp = timestamp;

            EyeGazeConfiguration availableEyeGazeConfiguration =
                GetEyesConfiguration(gazeData.Left. GazePointValidity, gazeData.Right. GazePointValidity);

            EyeGazeData leftEyeGazeInfo;
            EyeGazeData rightEyeGazeInfo;
            EyeGazeConfiguration availableEyePositionConfiguration;

            if (_devices.Device.Capabilities.HasCapability(DeviceCapability.SixDofTrackbox))
            {
                availableEyePositionConfiguration =
                    GetEyesConfiguration(gazeData.Left.EyeballCenterValidity,
                        gazeData.Right.EyeballCenterValidity);

                // The eye is transformed when the configuration is Both or names this eye;
                // otherwise it gets zero vectors, e.g. with Right, the left eye gets zeros.
                if (availableEyePositionConfiguration == EyeGazeConfiguration.Both ||
                    availableEyePositionConfiguration == EyeGazeConfiguration.Left)
                {
                    leftEyeGazeInfo =
                        GetEyeInfoBasedOnEyeballCenterFrom(gazeData.Left,
                            TransformVectorThroughMatrix);

                }
                else
                {
                    // Zeroing covers both millimetre vectors, so an eye with an invalid position
                    // also gets a zero millimetre gaze point even when its gaze point is valid;
                    // normalized values still pass through.
                    leftEyeGazeInfo =
                        GetEyeInfoBasedOnEyeballCenterFrom(gazeData.Left,
                            TransfromVectorToZero );
                }

                if (availableEyePositionConfiguration == EyeGazeConfiguration.Both ||
                    availableEyePositionConfiguration == EyeGazeConfiguration.Right)
                {
                    rightEyeGazeInfo =
                        GetEyeInfoBasedOnEyeballCenterFrom(gazeData.Right,
                            TransformVectorThroughMatrix);
                }
                else
                {
                    rightEyeGazeInfo =
                        GetEyeInfoBasedOnEyeballCenterFrom(gazeData.Right,
                            TransfromVectorToZero);
                }
            }
            else
            {
                availableEyePositionConfiguration =
                    GetEyesConfiguration(gazeData.Left.GazeOriginValidity,
                        gazeData.Right.GazeOriginValidity);

                if (availableEyePositionConfiguration == EyeGazeConfiguration.Both ||
                    availableEyePositionConfiguration == EyeGazeConfiguration.Left)
                {
                    leftEyeGazeInfo =
                        GetEyeInfoBasedOnGazeOriginFrom(gazeData.Left,
                            TransformVectorThroughMatrix);

                }
                else
                {
                    leftEyeGazeInfo =
                        GetEyeInfoBasedOnGazeOriginFrom(gazeData.Left,
                            TransfromVectorToZero);
                }

                if (availableEyePositionConfiguration == EyeGazeConfiguration.Both ||
                    availableEyePositionConfiguration == EyeGazeConfiguration.Right)
                {
                    rightEyeGazeInfo =
                        GetEyeInfoBasedOnGazeOriginFrom(gazeData.Right,
                            TransformVectorThroughMatrix);
                }
                else
                {
                    rightEyeGazeInfo =
                        GetEyeInfoBasedOnGazeOriginFrom(gazeData.Right,
                            TransfromVectorToZero);
                }
            }

            var advancedGazeData = new AdvancedGazeData(leftEyeGazeInfo, rightEyeGazeInfo,
                availableEyePositionConfiguration, availableEyeGazeConfiguration, timestamp);

            OnData(advancedGazeData);
        }

        /// <summary>
        /// Used in place of the matrix transform for an eye whose position is invalid; its input is
        /// discarded.
        /// </summary>
        private static Vector3 TransfromVectorToZero(Vector3 ignored)
        {
            return Vector3.Zero;
        }

        private Vector3 TransformVectorThroughMatrix(Vector3 toTransform)
        {
            return Transform(_transformationMatrix, toTransform);
        }

        /// <summary>
        /// Both valid gives Both, only left gives Left, only right gives Right, and neither gives
        /// None.
        /// </summary>
        private EyeGazeConfiguration GetEyesConfiguration(Validity validityLeft, Validity validityRight)
        {
            if (validityLeft.IsValid() && validityRight.IsValid())
            {
                return EyeGazeConfiguration.Both;
            }

            if (validityLeft.IsValid()) return EyeGazeConfiguration.Left;
            if (validityRight.IsValid()) return EyeGazeConfiguration.Right;

            return EyeGazeConfiguration.None;
        }
        
        /// <summary>
        /// Only the two millimetre vectors go through the transformation function; the normalized
        /// display point and track box position are copied as given. It differs from the
        /// eyeball-centre variant only in the eye position source.
        /// </summary>
        private EyeGazeData GetEyeInfoBasedOnGazeOriginFrom(GazeDataEye eyeData,
            Func<Vector3, Vector3> transformationFunction)
        {
            return new EyeGazeData(
                eyeData.GazePointOnDisplayNormalizedXy,
                transformationFunction(eyeData.GazePointFromEyeTrackerMmXyz),
                eyeData.EyePositionInTrackBoxNormalizedXyz,
                transformationFunction(eyeData.GazeOriginFromEyeTrackerMmXyz));
        }
        
        private EyeGazeData GetEyeInfoBasedOnEyeballCenterFrom(GazeDataEye eyeData,
            Func<Vector3, Vector3> transformationFunction)
        {
            return new EyeGazeData(
                eyeData.GazePointOnDisplayNormalizedXy,
                transformationFunction(eyeData.GazePointFromEyeTrackerMmXyz),
                eyeData.EyePositionInTrackBoxNormalizedXyz,
                transformationFunction(eyeData.EyeballCenterFromEyeTrackerMmXyz));
        }
        
        

        /// <summary>
        /// Each output component is a column dotted with the input, and x, y and z are then divided
        /// by w, so the result has w = 1; a w of zero gives infinite or NaN components.
        /// </summary>
        public static Vector4 Transform(Matrix transformationMatrix, Vector4 vector)
        {
            double x = Vector4.Dot(transformationMatrix.Column1, vector);
            double y = Vector4.Dot(transformationMatrix.Column2, vector);
            double z = Vector4.Dot(transformationMatrix.Column3, vector);
            double w = Vector4.Dot(transformationMatrix.Column4, vector);

            return new Vector4(x / w, y / w, z / w, 1);
        }

        /// <summary>Transforms a 3D vector by a given matrix.</summary>
        /// <param name="transformationMatrix">The matrix.</param>
        /// <param name="vector">The source vector.</param>
        /// <returns>The transformed vector.</returns>
        public static Vector3 Transform(Matrix transformationMatrix, Vector3 vector)
        {
            // Appends W = 1 so that the fourth component of each column, where a translation in
            // Row4 lands, is added in. The fourth column is never read, and no division happens.
            Vector4 vector4 = new Vector4(vector, 1.0);

            var x = Vector4.Dot(transformationMatrix.Column1, vector4);
            var y = Vector4.Dot(transformationMatrix.Column2, vector4);
            var z = Vector4.Dot(transformationMatrix.Column3, vector4);

            return new Vector3(x, y, z);
        }

        /// <summary>
        /// A null message causes the display area to be read again from the device; if that fails,
        /// the error is logged and the previous matrix stays in use.
        /// </summary>
        private void ProcessNotification(DisplayArea displayArea)
        {
            if (displayArea != null)
            {
                UpdateTransformationMatrix(displayArea);
            }
            else
            {
                var resultCode = _devices.Device.GetDisplayArea(out var device);

                if (resultCode == ResultCode.Success)
                {
                    UpdateTransformationMatrix(device);
                }
                else
                {
                    this.LogError($"failed to obtain the display area, error={resultCode}");
                }
            }
        }

        /// <summary>
        /// Declared async but awaits nothing, so the matrix is updated synchronously before the
        /// returned task completes.
        /// </summary>
        public async Task Send(DisplayArea message)
        {
            ProcessNotification(message);
        }

        /// <summary>
        /// translation is minus the midpoint of the top-right to bottom-left diagonal, so adding it
        /// moves the display centre to the origin. screenArea holds the top edge length as X and
        /// the left edge length as Y. For example, TL (-200,150,0), TR (200,150,0) and BL
        /// (-200,-150,0) give translation (0,0,0) and screenArea (400,300).
        /// </summary>
        private void UpdateTransformationMatrix(DisplayArea displayArea)
        {
            Vector3 topLeft = displayArea.TopLeft;
            Vector3 topRight = displayArea.TopRight;
            Vector3 bottomLeft = displayArea.BottomLeft;
            Vector3 translation = -(topRight + bottomLeft) / 2.0;
            var screenArea =
                new Vector2((topRight - topLeft).Length(), (bottomLeft - topLeft).Length());
            
            _transformationMatrix = CreateTransformationMatrixFromDisplayArea(topLeft, topRight, bottomLeft, translation, screenArea);
        }

        /// <summary>
        /// Builds three axes of the translated display and inverts them. alphaBetaGamma is half the
        /// top edge over half the width, deltaEpsilonZeta is the top-edge midpoint over half the
        /// height, and etaThetaKappa is their cross product over width times height divided by
        /// four. In the 400 by 300 example these are (1,0,0), (0,1,0) and (0,0,1).
        /// </summary>
        public static Matrix CreateTransformationMatrixFromDisplayArea(Vector3 topLeft, Vector3 topRight, Vector3 bottomLeft,
            Vector3 translation, Vector2 screenArea)
        {
            //to apply translation both on X,Y and Z
            var translatedTopLeft = topLeft + translation;
            var translatedTopRight = topRight + translation;

            // Despite its name, this is the midpoint of the top edge measured from the centre, and
            // translatedBottomLeft below is half the vector from top-left to top-right.
            var translatedBottomRight = (translatedTopRight + translatedTopLeft) / 2.0;
            var centeredTopRight = -translatedTopLeft;
            var translatedBottomLeft = (translatedTopRight + centeredTopRight) / 2.0;
            var basisV = Vector3.Cross(translatedBottomLeft, translatedBottomRight);
            
            // A zero width or height makes the divisors below zero, so the entries become infinite
            // or NaN.
            var basePoint2D = new Vector3(0.0, screenArea.Y / 2.0, 0);
            var basePoint2D2 = new Vector3(screenArea.X / 2.0, 0, 0);
            var basisV2D = Vector3.Cross(basePoint2D2, basePoint2D);
            
            double alpha = translatedBottomLeft.X / basePoint2D2.X;
            double beta = translatedBottomLeft.Y / basePoint2D2.X;
            double gamma = translatedBottomLeft.Z / basePoint2D2.X;
            
            double delta = translatedBottomRight.X / basePoint2D.Y;
            double epsilon = translatedBottomRight.Y / basePoint2D.Y;
            double zeta = translatedBottomRight.Z / basePoint2D.Y;
            
            double eta = basisV.X / basisV2D.Z;
            double theta = basisV.Y / basisV2D.Z;
            double kappa = basisV.Z / basisV2D.Z;
            
            var alphaBetaGamma = new Vector3(alpha, beta, gamma);
            var deltaEpsilonZeta = new Vector3(delta, epsilon, zeta);
            var etaThetaKappa = new Vector3(eta, theta, kappa);

            // Cross products of the axis pairs divided by the scalar triple product are the rows
            // of the inverse of the matrix whose columns are the three axes, so dotting a point
            // with them gives its coordinates along those axes. In the example, quotient is 1 and
            // b1, b2 and b3 are the unit axes.
            var b1 = Vector3.Cross(deltaEpsilonZeta, etaThetaKappa);
            var b2 = Vector3.Cross(etaThetaKappa, alphaBetaGamma);
            var b3 = Vector3.Cross(alphaBetaGamma, deltaEpsilonZeta);

            var quotient = Vector3.Dot(alphaBetaGamma, b1);

            b1 = b1 / quotient;
            b2 = b2 / quotient;
            b3 = b3 / quotient;
            
            var translationMatrix = Matrix.Identity;
            // Row4 pairs with the W = 1 that Transform(Matrix, Vector3) appends.
            translationMatrix.Row4 = new Vector4(translation, 1.0d);
            
            var rotationMatrix = new Matrix
            {
                Column1 = new Vector4(b1, 0),
                Column2 = new Vector4(b2, 0),
                Column3 = new Vector4(b3, 0),
                Column4 = new Vector4(0, 0, 0, 1)
            };

            return translationMatrix * rotationMatrix;
        }
    }
}
