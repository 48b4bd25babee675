/*
 * Registers handlers for key-down and key-up key-press commands with the command manager; both
 * handlers are empty lambdas, so receiving these commands triggers no action in this node.
 */
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Foundation;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// A node handling commands for keyboard emulation.
    /// </summary>
    internal sealed class KeyboardCommandInputNode : SourceNode<TimestampedInteractionModeCommand>
    {
        public KeyboardCommandInputNode(ICommandManager commandManager, bool moreThanOneLink)
            : base(moreThanOneLink)
        {
            commandManager.RegisterCommandHandler(CommandType.KeyPressKeyDown, cmd => { });
            commandManager.RegisterCommandHandler(CommandType.KeyPressKeyUp, cmd => { });
        }
    }
}
