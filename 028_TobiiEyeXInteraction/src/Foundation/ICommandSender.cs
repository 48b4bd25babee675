/*
 * Sends an action command of the given type and asynchronously returns the resulting interaction
 * object.
 */
using System.Threading.Tasks;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation
{
    public interface ICommandSender
    {
        Task<InteractionObject> SendActionCommandAsync(ActionType actionType);
    }
}
