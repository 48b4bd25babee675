using System.Threading.Tasks;
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    internal static class HandleCommandResultExtensions
    {
        /// <summary>
        /// A completion handler for a command that completes the source with the command's result.
        /// </summary>
        internal static AsyncDataHandler HandleCommandResult(this TaskCompletionSource<AsyncData> source)
        {
            return asyncData => source.CompleteAsyncOperation(asyncData);
        }
    }
}
