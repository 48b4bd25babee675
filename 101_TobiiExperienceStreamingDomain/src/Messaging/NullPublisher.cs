using System.Threading.Tasks;

namespace Tobii.Experience.Streaming.Domain.Messaging
{
    /// <summary>
    /// Publisher that never sends: attaching is refused and there is nothing to detach.
    /// </summary>
    public class NullPublisher<TMessage> : IPublisher<TMessage>
    {
        public Task<bool> Attach(IReceiver<TMessage> receiver)
        {
            return Task.FromResult(false);
        }

        public bool Detach(IReceiver<TMessage> receiver)
        {
            return false;
        }
    }
}
