using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tobii.EyeX.EyeTracking.Tests
{
    public class TetServiceStatusProviderTests
    {
        [Fact]
        public void StatusByteOfTheLocalServiceBecomesTheDeviceState()
        {
            var listener = new TcpListener(IPAddress.Loopback, 4466);
            listener.Start();
            var service = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        {
                            var stream = client.GetStream();
                            if (stream.ReadByte() == 0x11) stream.WriteByte(0x01);
                        }
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true };
            service.Start();

            var provider = new TetServiceStatusProvider();
            try
            {
                provider.Start();
                Assert.True(HostingTests.WaitFor(() => provider.DeviceState == DeviceState.FwUpgradeInProgress));
            }
            finally
            {
                provider.Dispose();
                listener.Stop();
            }
        }
    }
}
