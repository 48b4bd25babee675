/*
 * Asynchronous delivery endpoint that messages are sent into.
 */
using System.Threading.Tasks;

namespace Tobii.Experience.Streaming.Domain.Messaging
{
    public interface IReceiver<in TMessage>
    {
        Task Send(TMessage message);
    }
}
