/*
 * Schedules a handler together with its message and returns a task for the handling; the
 * cancellation token is optional.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Tobii.Experience.Streaming.Domain.Messaging.Execution
{
    public interface IExecutor
    {
        Task Push<TMessage>(Func<TMessage, Task> handleMessage, TMessage message, CancellationToken cancellationToken = default);
    }
}
