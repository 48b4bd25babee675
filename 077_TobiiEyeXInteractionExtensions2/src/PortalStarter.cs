/*
 * Implements the portal starter contract; StartPortal does nothing when called.
 */
using Tobii.EyeX.Interaction.Core.ExtensionContracts;

namespace Tobii.EyeX.Interaction.Extensions2
{
    public class PortalStarter : IPortalStarter
    {
        public void StartPortal()
        {
        }
    }
}
