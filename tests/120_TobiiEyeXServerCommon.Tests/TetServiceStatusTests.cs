using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.EyeTracking;
using Xunit;

namespace Tobii.EyeX.Server.Common.Tests
{
    /// <summary>
    /// The TET service status poll (built in the eye-tracking part) against a service on this
    /// machine that answers the status query.
    /// </summary>
    public class TetServiceStatusTests
    {
        [Fact]
        public async Task The_status_byte_of_the_local_service_becomes_the_device_state()
        {
            var listener = new TcpListener(IPAddress.Loopback, 4466);
            listener.Start();
            var queries = 0;
            var service = Task.Run(async () =>
            {
                using (var client = await listener.AcceptTcpClientAsync())
                {
                    var stream = client.GetStream();
                    var request = new byte[1];
                    if (await stream.ReadAsync(request, 0, 1) == 1 && request[0] == 0x11)
                    {
                        Interlocked.Increment(ref queries);
                        // Updating: a firmware upgrade is running.
                        await stream.WriteAsync(new byte[] { 0x01 }, 0, 1);
                    }
                }
            });

            var states = new TaskCompletionSource<DeviceState>();
            using (var provider = new TetServiceStatusProvider())
            {
                provider.DeviceStateChanged += (sender, state) => states.TrySetResult(state);
                provider.Start();
                try
                {
                    Assert.Same(states.Task, await Task.WhenAny(states.Task, Task.Delay(TimeSpan.FromSeconds(15))));
                    Assert.Equal(DeviceState.FwUpgradeInProgress, states.Task.Result);
                    Assert.Equal(1, queries);
                }
                finally
                {
                    provider.Stop();
                    listener.Stop();
                }
            }
        }
    }
}
