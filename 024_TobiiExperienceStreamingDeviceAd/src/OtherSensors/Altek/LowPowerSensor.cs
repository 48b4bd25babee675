/*
 * Builds the low-power sensor streams from one FaceInfo source and owns the subscriber behind it.
 * When the sensor is detected, a FaceInfoSubscriber feeds a FaceInfoStream; otherwise a NullStream
 * is used, so every public stream is still created. Presence, head pose, multi-face and ambient
 * light read the face info directly. User presence and multi-face also depend on a display
 * attention stream built from the low-power head pose. Disposing releases only the subscriber.
 */
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedHeadPose;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedPresence;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadPosition;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadRotation;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowPowerPresence;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention;
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention.Direction;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Timing;
using ExecutorIExecutor = Tobii.Experience.Streaming.Domain.Messaging.Execution.IExecutor;
using ExecutorDirectInvocationExecutor = Tobii.Experience.Streaming.Domain.Messaging.Execution.DirectInvocationExecutor;

namespace Tobii.Experience.Streaming.DeviceAdapter.OtherSensors.Altek
{
    internal class LowPowerSensor : ILowPowerSensorStreams, System.IDisposable
    {
        /// <summary>
        /// Stays null when no sensor is present, which Dispose handles through its null-conditional
        /// call.
        /// </summary>
        private readonly FaceInfoSubscriber _faceInfoSubscriber;

        public IAvailabilityStream<LowPowerPresenceData> LowPowerPresence { get; }
        public IAvailabilityStream<UserPresenceData> LowPowerUserPresence { get; }
        public IAvailabilityStream<AmbientLightLevelData> LowPowerAmbientLightLevel { get; }
        public IAvailabilityStream<MultiFaceData> LowPowerMultiFace { get; }
        public IAvailabilityStream<HeadPoseData> LowPowerHeadPose { get; }

        public LowPowerSensor(
            ITimerFactory timerFactory,
            IScreenManager screenManager,
            IAvailabilityStream<DisplayId> displayIdStream)
        {
            IAvailabilityStream<FaceInfo> faceInfoStream;
            if (FaceInfoSubscriber.IsSensorPresent())
            {
                _faceInfoSubscriber = new FaceInfoSubscriber(timerFactory);
                faceInfoStream = new FaceInfoStream(_faceInfoSubscriber, true);
            }
            else
            {
                faceInfoStream = new NullStream<FaceInfo>();
            }

            // The presence, head pose, multi-face and ambient light streams all receive this same
            // faceInfoStream instance.
            LowPowerPresence = new LowPowerPresenceStream(faceInfoStream);
            // This must be assigned before the display attention stream is built, because both
            // proxies read from LowPowerHeadPose.
            LowPowerHeadPose = new LowPowerHeadPoseStream(faceInfoStream, screenManager, displayIdStream, timerFactory.TimeProvider);
            // Head position and head rotation each come from LowPowerHeadPose, with NullStream
            // sources in the other two slots. Every executor here uses direct invocation.
            var displayAttentionStream = new DisplayAttentionStream(
                new HeadPositionProxyStream(
                    LowPowerHeadPose,
                    new NullStream<LowFreqHeadPositionData>(),
                    new NullStream<HeadPoseData>(),
                    new ExecutorDirectInvocationExecutor(),
                    new ExecutorDirectInvocationExecutor()),
                new HeadRotationProxyStream(
                    LowPowerHeadPose,
                    new NullStream<LowFreqHeadRotationData>(),
                    new NullStream<HeadPoseData>(),
                    new ExecutorDirectInvocationExecutor(),
                    new ExecutorDirectInvocationExecutor()),
                displayIdStream,
                timerFactory,
                new DirectionAlgorithmFactory(),
                screenManager,
                new ExecutorDirectInvocationExecutor(),
                new ExecutorDirectInvocationExecutor()
                );

            // User presence here comes from display attention rather than from face info. The same
            // display attention instance also drives the multi-face attention override.
            LowPowerUserPresence = new LowPowerUserPresenceStream(displayAttentionStream);
            LowPowerMultiFace = new LowPowerMultiFaceStream(faceInfoStream, displayAttentionStream);
            LowPowerAmbientLightLevel = new LowPowerAmbientLightLevelStream(faceInfoStream);
        }

        public void Dispose()
        {
            // Only the subscriber is disposed; the streams built in the constructor are not.
            _faceInfoSubscriber?.Dispose();
        }
    }
}
