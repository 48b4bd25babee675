/*
 * Shares two dataflow block option sets that differ only in SingleProducerConstrained, and node
 * constructors choose between them.
 */
namespace Tobii.EyeX.Core.Nodes.Base {
    using System.Threading.Tasks.Dataflow;

    internal static class DataflowConstants {
        /// <summary>
        /// This setting is valid only when one producer at a time posts to the block.
        /// </summary>
        public static ExecutionDataflowBlockOptions SingleProdConstrainedBlockOptions =
            new ExecutionDataflowBlockOptions {
                SingleProducerConstrained = true
            };

        public static ExecutionDataflowBlockOptions UnconstrainedBlockOptions = new ExecutionDataflowBlockOptions {
            SingleProducerConstrained = false
        };
    }
}
