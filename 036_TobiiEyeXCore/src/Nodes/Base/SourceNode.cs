using System.Threading.Tasks.Dataflow;

namespace Tobii.EyeX.Core.Nodes.Base
{
    /// <summary>
    /// A simple node that produces output, but receives no input.
    /// </summary>
    /// <typeparam name="TOutput">Type of this node's outgoing data.</typeparam>
    internal class SourceNode<TOutput> : NodeSource<TOutput>
    {
        public SourceNode(bool moreThanOneLink) : base(moreThanOneLink)
        {
            // This block assumes a single producer, so Post should be called from one thread at a
            // time.
            Source = new TransformBlock<TOutput, TOutput>(data => data, DataflowConstants.SingleProdConstrainedBlockOptions);
        }

        /// <summary>
        /// Data posted after disposal is dropped silently.
        /// </summary>
        protected void Post(TOutput data)
        {
            if (IsDisposed)
            {
                return;
            }

            SourceBlock.Post(data);
        }
    }
}
