/*
 * Asynchronous message sink; it is contravariant, so a consumer of a base type accepts derived
 * messages.
 */
using System.Threading.Tasks;

namespace Tobii.Experience.Streaming.Domain.Messaging
{
    public interface IConsumer<in TMessage>
    {
        Task Consume(TMessage message);
    }
}
