/*
 * Satisfies the external notifications contract with Run and Halt methods that do nothing.
 */
using Tobii.EyeX.Interaction.Core.ExtensionContracts;

namespace Tobii.EyeX.Interaction.Extensions2
{
    public class ExternalNotificationsListener : IExternalNotificationsListener
    {
        public void Run()
        {
        }

        public void Halt()
        {
        }
    }
}
