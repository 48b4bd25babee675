using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// Turns the clients' action commands (activate, pan, zoom ...) into timestamped mode commands.
    /// </summary>
    internal sealed class CommandNode : SourceNode<TimestampedInteractionModeCommand>
    {
        public CommandNode(ICommandManager commandManager, ITimestamper timestamper, bool moreThanOneLink)
            : base(moreThanOneLink)
        {
            commandManager.RegisterCommandHandler(CommandType.ExecuteAction,
                cmd => Post(new TimestampedInteractionModeCommand(timestamper.GetTimestampMs(), InteractionModeCommand.Create(cmd))));
        }
    }
}
