// Stands in for the avatar-loading SDK's operation pipeline (ReadyPlayerMe.Core): operations run
// one after another on a shared context, and any failure surfaces as a CustomException.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ReadyPlayerMe.Core
{
    public interface IOperation<T>
    {
        Task<T> Execute(T context, CancellationToken token);
    }

    public class CustomException : Exception
    {
        public CustomException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    public class OperationExecutor<T>
    {
        private readonly IOperation<T>[] operations;

        public OperationExecutor(IOperation<T>[] operations)
        {
            this.operations = operations;
        }

        /// <summary>
        /// Seconds the whole pipeline may take.
        /// </summary>
        public int Timeout { get; set; } = 60;

        public async Task<T> Execute(T context)
        {
            using (var cancellation = new CancellationTokenSource(TimeSpan.FromSeconds(Timeout)))
            {
                foreach (var operation in operations)
                {
                    try
                    {
                        context = await operation.Execute(context, cancellation.Token);
                    }
                    catch (CustomException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        throw new CustomException(operation.GetType().Name + " failed: " + e.Message, e);
                    }
                }
                return context;
            }
        }
    }
}
