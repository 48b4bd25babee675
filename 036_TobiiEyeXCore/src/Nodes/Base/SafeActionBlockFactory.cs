namespace Tobii.EyeX.Core.Nodes.Base {
    using System;
    using System.Threading.Tasks.Dataflow;
    using Experience.Logging.Abstractions;

    /// <summary>
    /// A helper class to construct <see cref="ActionBlock{T}"/> where the delegate is wrapped in a safety wrapper that guarantees 
    /// that exceptions raised as part of execution will be logged.
    /// </summary>
    internal static class SafeActionBlockFactory {
        /// <summary>
        /// Every message runs inside a try/catch, so a throwing handler is logged and the block
        /// keeps accepting data instead of faulting.
        /// </summary>
        public static ActionBlock<T> Create<T>(object logObject, Action<T> messageHandler, ExecutionDataflowBlockOptions options) {
            return new ActionBlock<T>(data => {
                try {
                    messageHandler.Invoke(data);
                } catch (Exception ex) {
                    // logObject is used both as the log source and, via its ToString, as the node
                    // name in the message.
                    logObject.LogError("Error in Data handler" + messageHandler.Method.Name + " in node " + logObject, ex);
                }
            }, options);
        }
    }
}
