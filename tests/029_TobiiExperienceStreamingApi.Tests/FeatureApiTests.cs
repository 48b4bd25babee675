using System;
using Tobii.Experience.Streaming.Domain.Features;
using Tobii.StreamEngine;
using Xunit;

namespace Tobii.Experience.Streaming.Api.Tests
{
    public class FeatureApiTests
    {
        private static readonly TimeSpan Tick = TimeSpan.FromMilliseconds(500);

        [Fact]
        public void DimsWhenTheUserStaysAwayPastTheTimeoutAndRestoresWhenTheyReturn()
        {
            var settings = new FeatureApiSettings { DimFeatureSettings = new DimFeatureSettings { DimTimeOut = TimeSpan.FromSeconds(5) } };
            using (var harness = new Harness(settings))
            {
                var dim = harness.Api.DimFeature;
                dim.Start().GetAwaiter().GetResult();

                var start = harness.Timers.TimeProvider.UtcNow;
                harness.FeedUntil(tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_AWAY, Tick, () => harness.Dimmer.Dims > 0);
                Assert.True(harness.Timers.TimeProvider.UtcNow - start >= settings.DimFeatureSettings.DimTimeOut);

                var undims = harness.Dimmer.Undims;
                harness.FeedUntil(tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_PRESENT, Tick, () => harness.Dimmer.Undims > undims);
                Assert.Equal(1, harness.Dimmer.Dims);
                dim.Stop().GetAwaiter().GetResult();
            }
        }

        [Fact]
        public void BlursWhenTheUserIsAwayAndASnoozeHoldsTheBlurOffForItsDuration()
        {
            using (var harness = new Harness())
            {
                var privacy = harness.Api.PrivacyFeature;
                privacy.Start().GetAwaiter().GetResult();

                harness.FeedUntil(tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_AWAY, Tick, () => harness.BlurManager.Blurs > 0);

                privacy.Snooze(TimeSpan.FromMinutes(1)).GetAwaiter().GetResult();
                Assert.Equal(1, harness.BlurManager.Unblurs);

                // Still away for half the snooze: no blur.
                var end = harness.Timers.TimeProvider.UtcNow.AddSeconds(30);
                harness.FeedUntil(tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_AWAY, Tick, () => harness.Timers.TimeProvider.UtcNow >= end);
                Assert.Equal(1, harness.BlurManager.Blurs);

                // The snooze runs out and the blur comes back.
                harness.FeedUntil(tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_AWAY, Tick, () => harness.BlurManager.Blurs > 1);
                privacy.Stop().GetAwaiter().GetResult();
            }
        }

        [Fact]
        public void ASnoozeThatStartsWhileTheBlurCountsDownHoldsTheBlurOff()
        {
            var settings = new FeatureApiSettings();
            settings.PrivacyFeatureSettings.BlurStreamSettings.BlurTimeout = TimeSpan.FromSeconds(10);
            using (var harness = new Harness(settings))
            {
                var privacy = harness.Api.PrivacyFeature;
                privacy.Start().GetAwaiter().GetResult();

                // Away for half the blur timeout: the countdown runs, nothing is blurred yet.
                var snoozeAt = harness.Timers.TimeProvider.UtcNow.AddSeconds(5);
                harness.FeedUntil(tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_AWAY, Tick, () => harness.Timers.TimeProvider.UtcNow >= snoozeAt);
                Assert.Equal(0, harness.BlurManager.Blurs);

                privacy.Snooze(TimeSpan.FromMinutes(1)).GetAwaiter().GetResult();

                // Still away well past the blur timeout, within the snooze: no blur.
                var end = harness.Timers.TimeProvider.UtcNow.AddSeconds(30);
                harness.FeedUntil(tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_AWAY, Tick, () => harness.Timers.TimeProvider.UtcNow >= end);
                Assert.Equal(0, harness.BlurManager.Blurs);
                privacy.Stop().GetAwaiter().GetResult();
            }
        }

        [Fact]
        public void FaceIdEnrolmentIsRefusedAndItsStateStreamNotReadyWithoutAFaceIdLicence()
        {
            using (var harness = new Harness())
            {
                var enrollment = harness.Api.FaceIdEnrollmentHandler;
                var faceIdState = harness.Device.DeviceStreams.FaceIdState;

                Assert.False(enrollment.Available);
                Assert.False(enrollment.Enroll());
                Assert.False(enrollment.Enrolled);
                Assert.False(faceIdState.Availability.Available);
                Assert.False(faceIdState.Readiness.IsReady);
            }
        }
    }
}
