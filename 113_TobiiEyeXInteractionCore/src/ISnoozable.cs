/*
 * Adds snooze requests, tagged with client info, to the read-only snooze flag.
 */
using Tobii.EyeX.Interaction.Core.Snooze;

namespace Tobii.EyeX.Interaction.Core
{
    public interface ISnoozable : IKnowIfSnoozed
    {
        void RequestSnooze(SnoozeClientInfo snoozeClientInfo);
    }
}
