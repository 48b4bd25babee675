using System;
using System.IO;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.Tech.NETCommon.IO;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice;
using Xunit;

namespace Tobii.EyeX.Interaction.Core.Tests
{
    public class LastConnectedDeviceStorageTests
    {
        [Fact]
        public void A_stored_last_device_that_is_no_uri_does_not_stop_the_start()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var file = Path.Combine(folder, "SystemConfiguration.json");
                File.WriteAllText(file, "{ \"SystemQuit\": \"False\", \"SystemEnabled\": \"True\", \"LastConnectedDevice\": \"IS404-100107140654\" }");
                var manager = new LastConnectedDeviceManager(new DefaultTimeProvider());

                new LastConnectedDeviceStorage(new SystemConfigurationHelper(file, new FileSystem(), new ThreadSleeper(new DefaultTimerFactory())), manager);

                Assert.Null(manager.Device);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
