/*
 * Accepts interaction-mode commands on two input links, tagging the first as "keyboard" and the
 * second as "command". Each command is expanded into an ordered list of mode on/off messages, and
 * every message carries the command's timestamp. The list is posted as one array, so a multi-step
 * sequence such as a pulse reaches downstream nodes together and in order. An action type that is
 * not listed throws before anything is posted.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Core.Nodes.Base;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// Converts received mode commands into Engine messages.
    /// </summary>
    class InputNode : PropagatorNode<TimestampedInteractionModeCommand, TimestampedInteractionModeCommand, TimestampedEngineInteractionModeMessage[]>
    {
        public InputNode(bool moreThanOneLink) : base(moreThanOneLink)
        {
            AlwaysProcessData = true;
        }

        public override void OnDataReceived1(TimestampedInteractionModeCommand inputData)
        {
            Instrumentation.Increment(CounterEnum.MessagesReceivedInput);

            // The source string ends up in each message's origin, for example
            // "InputNode-keyboard".
            var sendQueue = CreateModeMessagesFromCommand(inputData, "keyboard");
            PostItems(sendQueue);
        }

        public override void OnDataReceived2(TimestampedInteractionModeCommand inputData)
        {
            Instrumentation.Increment(CounterEnum.MessagesReceivedInput);

            var sendQueue = CreateModeMessagesFromCommand(inputData, "command");
            PostItems(sendQueue);
        }

        private static List<TimestampedEngineInteractionModeMessage> CreateModeMessagesFromCommand(TimestampedInteractionModeCommand modeCommand, string source)
        {
            var sendQueue = new List<TimestampedEngineInteractionModeMessage>();

            // Each case appends its messages in the order they must be applied. The default case
            // throws ArgumentOutOfRangeException, so an unknown action posts nothing.
            switch (modeCommand.Data.ActionType)
            {
                case Tobii.Interaction.Framework.ActionType.Activate:
                    // Using hardware buttons to activate doesn't set the Activation Mode - it's an implicit effect of the button down/up events.
                    PulseMode(modeCommand.Timestamp, EngineInteractionModes.Activating, sendQueue, source);
                    // An Activate command produces three messages: Activating true, Activating
                    // false, then ActivationMode false. The last one makes sure activation mode
                    // ends up off.
                    SetMode(modeCommand.Timestamp, EngineInteractionModes.ActivationMode, false, sendQueue, source);
                    break;
                case Tobii.Interaction.Framework.ActionType.ActivateBegin:
                    SetMode(modeCommand.Timestamp, EngineInteractionModes.ActivationMode, true, sendQueue, source);
                    break;
                case Tobii.Interaction.Framework.ActionType.ActivateEnd:
                    SetMode(modeCommand.Timestamp, EngineInteractionModes.ActivationMode, false, sendQueue, source);
                    break;
                case Tobii.Interaction.Framework.ActionType.PanBegin:
                    SetMode(modeCommand.Timestamp, EngineInteractionModes.PanningMode, true, sendQueue, source);
                    break;
                case Tobii.Interaction.Framework.ActionType.PanEnd:
                    SetMode(modeCommand.Timestamp, EngineInteractionModes.PanningMode, false, sendQueue, source);
                    break;
                // A JumpPan command produces four messages: PanningMode true, JumpPanning true,
                // JumpPanning false, PanningMode false. The jump pulse therefore happens inside an
                // open panning mode, and panning is off again afterwards.
                case Tobii.Interaction.Framework.ActionType.JumpPan:
                    SetMode(modeCommand.Timestamp, EngineInteractionModes.PanningMode, true, sendQueue, source);
                    PulseMode(modeCommand.Timestamp, EngineInteractionModes.JumpPanning, sendQueue, source);
                    SetMode(modeCommand.Timestamp, EngineInteractionModes.PanningMode, false, sendQueue, source);
                    break;
                case Tobii.Interaction.Framework.ActionType.ZoomIn:
                    // The zoom direction travels in the property bag, and the same bag is attached
                    // to both the on message and the off message.
                    PulseMode(modeCommand.Timestamp, EngineInteractionModes.Zooming, sendQueue, source, new PropertyBagBuilder().Add("ZoomDirection", ZoomDirection.ZoomIn).Build());
                    break;
                case Tobii.Interaction.Framework.ActionType.ZoomOut:
                    PulseMode(modeCommand.Timestamp, EngineInteractionModes.Zooming, sendQueue, source, new PropertyBagBuilder().Add("ZoomDirection", ZoomDirection.ZoomOut).Build());
                    break;
                case Tobii.Interaction.Framework.ActionType.AutopanToggle:
                    PulseMode(modeCommand.Timestamp, EngineInteractionModes.AutoPanToggle, sendQueue, source);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return sendQueue;
        }

        /// <summary> Sets the given mode to the given value. </summary>
        private static void SetMode(double timestamp, EngineInteractionModes mode, bool isActive, List<TimestampedEngineInteractionModeMessage> sendQueue, string source)
        {
            // The origin is the source with "InputNode-" in front of it, matching the origin
            // PulseMode uses.
            sendQueue.Add(new TimestampedEngineInteractionModeMessage(timestamp, mode, isActive, "InputNode-" + source));
        }

        /// <summary> Sets the given mode to true then false. </summary>
        private static void PulseMode(double timestamp, EngineInteractionModes mode, List<TimestampedEngineInteractionModeMessage> sendQueue, string source, IPropertyBag data=null)
        {
            // Both messages share the timestamp and the payload, and true is always added before
            // false.
            sendQueue.Add(new TimestampedEngineInteractionModeMessage(timestamp, mode, true, "InputNode-" + source, data));
            sendQueue.Add(new TimestampedEngineInteractionModeMessage(timestamp, mode, false, "InputNode-" + source, data));
        }

        private void PostItems(List<TimestampedEngineInteractionModeMessage> sendQueue)
        {
            // Every case adds at least one message or throws, so the posted array is never empty.
            Post(sendQueue.ToArray());
        }
    }
}
