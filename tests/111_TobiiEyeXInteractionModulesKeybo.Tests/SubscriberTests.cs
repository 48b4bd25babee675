using System;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Tests
{
    public class SubscriberTests
    {
        private static async Task<string> Read(NamedPipeClientStream client)
        {
            var buffer = new byte[256];
            var read = client.ReadAsync(buffer, 0, buffer.Length);
            Assert.Same(read, await Task.WhenAny(read, Task.Delay(TimeSpan.FromSeconds(10))));
            return Encoding.UTF8.GetString(buffer, 0, read.Result);
        }

        [Fact]
        public async Task ASubscriberGetsTheLatestMessageOnConnectAndEachPublishAfter()
        {
            var pipeName = "KeyboardLightTests_" + Guid.NewGuid().ToString("N");
            using (var subscriber = new Subscriber(42, pipeName, () => "zone 3"))
            using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.In))
            {
                subscriber.Run();
                client.Connect(10000);

                Assert.Equal("zone 3", await Read(client));

                await subscriber.Send("zone 5");
                Assert.Equal("zone 5", await Read(client));
            }
        }
    }
}
