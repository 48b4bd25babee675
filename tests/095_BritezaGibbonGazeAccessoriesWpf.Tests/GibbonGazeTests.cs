using System.Threading;
using Microsoft.Win32;
using Briteza.GibbonGazeAccessories;
using Briteza.GibbonGazeAccessories.Wpf.Flash;
using Briteza.GibbonGazeAccessories.Wpf.SusiSupport;
using Xunit;

namespace Briteza.GibbonGazeAccessories.Wpf.Tests
{
    public class GibbonGazeTests
    {
        private const uint SusiTriangleLed = 12;
        private const uint SusiVolumeUpLed = 9;

        private static uint SusiIntensity(uint led)
        {
            var intensity = 0u;
            Assert.Equal(0u, SusiWrapper.SusiLedGetIntensity(led, ref intensity));
            return intensity;
        }

        [Fact]
        public void SetLedIntensity_ReachesTheBoardAsPercentOfTheLedsSusiId()
        {
            var gaze = new GibbonGaze();
            Assert.True(gaze.Initialize());

            gaze.SetLedIntensity(GibbonGazeLed.Triangle, 0.75f);
            gaze.SetLedIntensity(GibbonGazeLed.VolumeUp, 1.5f);

            Assert.Equal(75u, SusiIntensity(SusiTriangleLed));
            Assert.Equal(100u, SusiIntensity(SusiVolumeUpLed));
            Assert.Equal(0.75f, gaze.GetLedIntensity(GibbonGazeLed.Triangle));
        }

        [Fact]
        public void AnimateLedIntensity_FadesToTheTargetOnTheTimer()
        {
            var gaze = new GibbonGaze();
            Assert.True(gaze.Initialize());

            gaze.AnimateLedIntensity(GibbonGazeLed.Square, 0f, 0.6f, 200);

            for (var i = 0; i < 100 && SusiIntensity(11) != 60u; i++)
                Thread.Sleep(20);
            Assert.Equal(60u, SusiIntensity(11));
        }

        [Fact]
        public void Flash_IsDrivenOnlyWithWebcamConsent()
        {
            const string webcam = @"Software\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\webcam";
            Assert.False(new GibbonGaze().IsFlashInitialized());

            using (var hive = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
            {
                hive.CreateSubKey(webcam).SetValue("Value", "Allow");
                hive.CreateSubKey(webcam + @"\NonPackaged").SetValue("Value", "Allow");
                try
                {
                    var gaze = new GibbonGaze();
                    Assert.True(gaze.IsFlashInitialized());

                    byte register = 0x44;
                    GibbonGazeFlash.SetASICRegister(0, 0x2043, register);
                    gaze.SetFlashPowered(true);
                    GibbonGazeFlash.GetASICRegister(0, 0x2043, ref register);
                    Assert.Equal(0x4C, register);
                }
                finally
                {
                    hive.DeleteSubKeyTree(webcam);
                }
            }
        }

        [Fact]
        public void Calls_BeforeInitialize_Throw()
        {
            Assert.Throws<NotInitializedExcepetion>(() => new GibbonGaze().SetLedIntensity(GibbonGazeLed.Square, 1f));
        }
    }
}
