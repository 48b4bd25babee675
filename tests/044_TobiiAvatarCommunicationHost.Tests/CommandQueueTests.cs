using System;
using System.Text;
using Tobii.AvatarCommunication.Commands;
using Tobii.AvatarCommunication.CommunicationApis;
using Xunit;

namespace Tobii.AvatarCommunication.Host.Tests
{
    public class CommandQueueTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromMilliseconds(100);

        [Fact]
        public void Dequeue_ReturnsQueuedCommandsOldestFirst_WithTheirArguments()
        {
            using (var queue = new CommunicationApiFactory().CreateCommandQueue("command order test"))
            {
                Assert.True(queue.Enqueue(new Command(CommandIndex.Acknowledge), Timeout));
                Assert.True(queue.Enqueue(new Command(CommandIndex.LoadAvatar, Encoding.UTF8.GetBytes("avatar.glb")), Timeout));
                Assert.True(queue.Enqueue(new Command(CommandIndex.Exit), Timeout));

                Assert.Equal(CommandIndex.Ack, queue.Dequeue(Timeout).Index);
                var load = queue.Dequeue(Timeout);
                Assert.Equal(CommandIndex.SetCurrentAvatarURL, load.Index);
                Assert.Equal("avatar.glb", Encoding.UTF8.GetString(load.Argument));
                Assert.Equal(CommandIndex.ClientStop, queue.Dequeue(Timeout).Index);
                Assert.Null(queue.Dequeue(Timeout));
            }
        }

        [Fact]
        public void Enqueue_ReturnsFalse_WhenTheCommandDoesNotFitTheDataArea()
        {
            using (var queue = new CommunicationApiFactory().CreateCommandQueue("command size test"))
            {
                Assert.True(queue.Enqueue(new Command(CommandIndex.Acknowledge), Timeout));
                Assert.False(queue.Enqueue(new Command(CommandIndex.LoadAvatar, new byte[30000]), Timeout));

                Assert.Equal(CommandIndex.Ack, queue.Dequeue(Timeout).Index);
                Assert.Null(queue.Dequeue(Timeout));
            }
        }
    }
}
