using Microsoft.Win32;
using Xunit;

namespace Tobii.EyeX.Service.Extensions2.Tests
{
    public class StatisticsGuardTests
    {
        [Fact]
        public void TransmissionFollowsTransmitUsageDataWhileRecordingIsAlwaysAllowed()
        {
            using (var perUser = Registry.LocalMachine.CreateSubKey(@"Software\Tobii\EyeX\PerUser"))
            using (var guard = new StatisticsGuard())
            {
                try
                {
                    perUser.SetValue("TransmitUsageData", "False");
                    Assert.False(guard.CanTransmitStatistics());
                    Assert.True(guard.CanRecordStatistics());

                    perUser.SetValue("TransmitUsageData", "True");
                    Assert.True(guard.CanTransmitStatistics());

                    perUser.DeleteValue("TransmitUsageData");
                    Assert.False(guard.CanTransmitStatistics());
                }
                finally
                {
                    perUser.DeleteValue("TransmitUsageData", false);
                }
            }
        }
    }
}
