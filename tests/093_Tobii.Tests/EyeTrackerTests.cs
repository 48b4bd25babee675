using System;
using System.Threading;
using Tobii.StreamEngine;
using Tobii.StreamEngine.Net;
using Tobii.StreamEngine.Simulation;
using Xunit;

namespace Tobii.StreamEngine.Net.Tests
{
    public class EyeTrackerTests : IDisposable
    {
        private readonly ManualResetEventSlim _received = new ManualResetEventSlim();
        private tobii_gaze_point_t _sample;

        public EyeTrackerTests()
        {
            EyeTrackerFactory.Init();
        }

        public void Dispose()
        {
            SimulatedEyeTracker.Connected = true;
            EyeTrackerFactory.Terminate();
        }

        private void OnGazePoint(ref tobii_gaze_point_t gazePoint, IntPtr userData)
        {
            _sample = gazePoint;
            _received.Set();
        }

        private static tobii_gaze_point_t GazeAt(float x, float y) => new tobii_gaze_point_t
        {
            timestamp_us = 4711,
            validity = tobii_validity_t.TOBII_VALIDITY_VALID,
            position = new TobiiVector2 { x = x, y = y }
        };

        [Fact]
        public void ListedTrackerRaisesGazePointWithTheSampleFed()
        {
            var url = Assert.Single(EyeTrackerFactory.ListEyeTrackers());
            var tracker = EyeTrackerFactory.Create(url);
            try
            {
                tracker.GazePoint += OnGazePoint;
                tracker.StartProcessingCallbacks();

                SimulatedEyeTracker.Feed(GazeAt(0.25f, 0.75f));

                Assert.True(_received.Wait(3000));
                Assert.Equal(4711, _sample.timestamp_us);
                Assert.Equal(0.25f, _sample.position.x);
                Assert.Equal(0.75f, _sample.position.y);
            }
            finally
            {
                tracker.Dispose();
            }
        }

        [Fact]
        public void CallbackThreadReconnectsAfterTheConnectionIsLost()
        {
            var tracker = EyeTrackerFactory.Create(EyeTrackerFactory.ListEyeTrackers()[0]);
            try
            {
                tracker.GazePoint += OnGazePoint;
                tracker.StartProcessingCallbacks();
                SimulatedEyeTracker.Connected = false;
                Assert.Empty(EyeTrackerFactory.ListEyeTrackers());
                Thread.Sleep(700);
                SimulatedEyeTracker.Connected = true;

                SimulatedEyeTracker.Feed(GazeAt(0.5f, 0.5f));

                Assert.True(_received.Wait(3000));
                Assert.Equal(0.5f, _sample.position.x);
            }
            finally
            {
                tracker.Dispose();
            }
        }
    }
}
