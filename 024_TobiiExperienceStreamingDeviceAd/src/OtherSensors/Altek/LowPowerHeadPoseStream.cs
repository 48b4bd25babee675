/*
 * Converts each FaceInfo into HeadPoseData using only the first face. Position is the normalized
 * face centre, offset from the middle and scaled by the tracked screen's physical size. Z is the
 * reported distance, and rotation angles go from degrees to radians. The screen size comes from a
 * DisplayId stream that is attached when the first HeadPoseData receiver attaches and detached
 * when the last one leaves. HandleMessage resolves the id to an enumerated screen and stores its
 * dimensions. Transform is static because it is handed to the base constructor, so it reads the
 * dimensions and the time provider from static fields.
 */
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using System;
using System.Linq;
using System.Threading.Tasks;
using HeadRotationValidity = Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose.HeadRotationValidity;
using Timestamp = Tobii.Experience.Streaming.Domain.Timestamp;

namespace Tobii.Experience.Streaming.DeviceAdapter.OtherSensors.Altek
{
    /// <summary>
    /// A transform availability stream to convert the Altek face information generic HPD stream
    /// HappyTIP broadcasts head pose in radians around X, inverted Y and Z axes (based on sample output)
    /// </summary>
    internal class LowPowerHeadPoseStream : TransformAvailabilityStream<FaceInfo, HeadPoseData>
    {
        private const double Deg2Rad = Math.PI / 180.0;

        private readonly IScreenManager _screenManager;
        private readonly InboundEndpoint<DisplayId> _displayIdEndpoint;

        /// <summary>
        /// Static so the static Transform can reach it. Each new instance overwrites it for every
        /// instance.
        /// </summary>
        private static ITimeProvider _timeProvider;

        /// <summary>
        /// Shared across instances: HandleMessage writes it and Transform reads it for every
        /// position it computes.
        /// </summary>
        private static Size _trackedScreenDimensions;

        public LowPowerHeadPoseStream(
            IAvailabilityStream<FaceInfo> source,
            IScreenManager screenManager,
            IAvailabilityStream<DisplayId> displayIdStream,
            ITimeProvider timeProvider) :
            base(source, Transform)
        {
            _screenManager = screenManager;
            _timeProvider = timeProvider;
            // Each DisplayId arriving on this endpoint is handled by HandleMessage.
            _displayIdEndpoint = new InboundEndpoint<DisplayId>(new DirectInvocationExecutor(null), HandleMessage);

            ((OutboundEndpoint<HeadPoseData>)Publisher).OnFirstReceiverAttached += async (_, receiver) =>
            {
                await displayIdStream.Publisher.Attach(_displayIdEndpoint);
            };
            ((OutboundEndpoint<HeadPoseData>)Publisher).OnLastReceiverDetached += (_, receiver) =>
            {
                displayIdStream.Publisher.Detach(_displayIdEndpoint);
            };
        }

        private Task HandleMessage(DisplayId trackedScreenId)
        {
            var enumeratedScreens = _screenManager.Current.Screens;

            // A null or invalid id returns without touching the stored dimensions. The error is
            // logged only when screens exist, and the debug line is logged either way.
            if (trackedScreenId == null || trackedScreenId.IsValid == false)
            {
                if (enumeratedScreens.Count > 0)
                {
                    this.LogError("Tracked screen could not be found among enumerated screens");
                }

                this.LogDebug("No screens available on the system");
                return Task.CompletedTask;
            }

            // Finds the first screen that has a display device whose DeviceInstanceId equals the
            // monitor instance id, compared ordinally and ignoring case.
            var trackedScreenIndex =
                enumeratedScreens
                    .ToArray()
                    .IndexOfFirst(s => s.DisplayDevices.Any(d =>
                        d.DeviceInstanceId.Equals(trackedScreenId.MonitorInstanceId,
                            StringComparison.OrdinalIgnoreCase)));

            // Physical screen size scales the normalized face centre. When IndexOfFirst finds no
            // match, the previous screen dimensions stay in place.
            if (trackedScreenIndex < 0)
            {
                this.LogError("Tracked screen could not be found among enumerated screens");
                return Task.CompletedTask;
            }

            _trackedScreenDimensions = enumeratedScreens[trackedScreenIndex].PhysicalDimensions;

            return Task.CompletedTask;
        }

        private static HeadPoseData Transform(FaceInfo info)
        {   
            // Total_Faces, not the length of Faces, decides tracking. When it is above 0, Faces[0]
            // is read; otherwise every value is 0 and both validities are invalid.
            var headTracked = info.Total_Faces > 0;

            // Example: a normalized X of 0.75 on a screen 300 wide gives (0.75 - 0.5) * 300 = 75.
            // A Yaw of 30 gives a Y rotation of -30 * π/180 ≈ -0.524. Pitch maps to X and Roll to
            // Z, both keeping their sign. The timestamp comes from the time provider at transform
            // time, not from the sensor.
            return new HeadPoseData
            {
                PositionValidity = headTracked ? Validity.Valid : Validity.Invalid,
                Position =
                    new Vector3
                    {
                        X = headTracked ? (info.Faces[0].Coordinates_Normalized.X - 0.5) * _trackedScreenDimensions.Width : 0,
                        Y = headTracked ? (info.Faces[0].Coordinates_Normalized.Y - 0.5) * _trackedScreenDimensions.Height : 0,
                        Z = headTracked ? info.Faces[0].Distance_MM : 0 // Not mapping units, reported in mm by sensor
                    },
                RotationValidity =
                    headTracked ? HeadRotationValidity.ValidXyz : HeadRotationValidity.InvalidXyz,
                Rotation =
                    new Vector3
                    {
                        X = headTracked ? info.Faces[0].Rotation.Pitch * Deg2Rad : 0,
                        Y = headTracked ? -info.Faces[0].Rotation.Yaw * Deg2Rad : 0, // Invert Y axix vs source values to align w/ Tobii STREAM ENGINE sign conventions
                        Z = headTracked ? info.Faces[0].Rotation.Roll * Deg2Rad : 0
                    },
                Timestamp = new Timestamp { Value = _timeProvider.Timestamp.RawTicks }
            };
        }
    }
}
