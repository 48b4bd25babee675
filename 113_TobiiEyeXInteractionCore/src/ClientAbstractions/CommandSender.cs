/*
 * Sends an action command through the injected context: SendActionCommandAsync builds the command
 * for the given action type and returns the task from executing it.
 */
using Tobii.EyeX.Client;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Interaction.Core.ClientAbstractions
{
    public class CommandSender : ICommandSender
    {
        private readonly IContext _context;
        public CommandSender(IContext context)
        {
            _context = context;
        }

        public System.Threading.Tasks.Task<InteractionObject> SendActionCommandAsync(ActionType actionType)
        {
            return _context.CreateActionCommand(actionType).ExecuteAsync();
        }
    }
}
