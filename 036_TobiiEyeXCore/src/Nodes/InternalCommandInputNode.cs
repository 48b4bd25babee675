using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Server.Common;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// Pushes the current interaction mode.
    /// </summary>
    internal sealed class InternalCommandInputNode : SourceNode<TimestampedInternalInteractionMode>
    {
        private readonly ITimestamper _timestamper;

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalCommandInputNode"/> class.
        /// </summary>
        /// <param name="timestamper">The timestamper's.</param>
        /// <param name="keyboardInputHandler">The keyboard input handler.</param>
        /// <param name="moreThanOneLink">
        /// <code>True</code> iff this node is connected to more than one link (<see cref="DataNode"/>).
        /// </param>
        public InternalCommandInputNode(IKeyboardInputHandler keyboardInputHandler, ITimestamper timestamper, bool moreThanOneLink)
            : base(moreThanOneLink)
        {
            // The node keeps the timestamper so each mode change can be stamped with the time it
            // arrives.
            _timestamper = timestamper;

            // Links
            keyboardInputHandler.InternalActionFromKeyboardReceived += OnActionFromKeyboardReceived;
        }

        /// <summary>
        /// Ons the action from keyboard received.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="commandEventArg">The <see cref="CommandEventArg"/> instance containing the event data.</param>
        private void OnActionFromKeyboardReceived(object sender, CommandEventArg<InternalActionType> commandEventArg)
        {
            // The timestamp is taken when the keyboard event arrives, not when the command was
            // issued, so handler latency is included.
            var action = new TimestampedInternalInteractionMode(_timestamper.GetTimestampMs(), commandEventArg.Command);
            Post(action);
        }
    }
}
