/*
 * Lets receivers attach asynchronously and detach synchronously, each reporting success as a bool.
 */
using System.Threading.Tasks;

namespace Tobii.Experience.Streaming.Domain.Messaging
{
    public interface IPublisher<out TMessage>
    {
        Task<bool> Attach(IReceiver<TMessage> receiver);
        bool Detach(IReceiver<TMessage> receiver);
    }
}
