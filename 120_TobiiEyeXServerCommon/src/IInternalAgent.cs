/*
 * Interaction agent contract that adds a name, a tracking-need flag and a start call.
 */
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Server.Common
{
    public interface IInternalAgent : IInteractionAgent
    {
        string Name { get; }
        bool NeedsTracking { get; }
        void Start();
    }
}
