using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Experience.Streaming.Domain.Messaging.Execution
{
    /// <summary>
    /// Runs the handler at once on the sender's thread, so messages are handled in the order they
    /// are sent and the sender's await completes when the handler has. A handler's failure is
    /// logged (to the given logger, else the default log) and passed on to the sender.
    /// </summary>
    public class DirectInvocationExecutor : IExecutor
    {
        private readonly ILogger _logger;

        public DirectInvocationExecutor(ILogger logger = null)
        {
            _logger = logger;
        }

        public async Task Push<TMessage>(Func<TMessage, Task> handleMessage, TMessage message, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                await handleMessage(message);
            }
            catch (Exception e)
            {
                var text = $"Handling {typeof(TMessage).Name} failed: {e.Message}";
                if (_logger != null)
                {
                    _logger.LogError(text, e);
                }
                else
                {
                    this.LogError(text, e);
                }
                throw;
            }
        }
    }
}
