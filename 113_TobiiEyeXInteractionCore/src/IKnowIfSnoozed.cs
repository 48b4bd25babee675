/*
 * A read-only snooze flag, extended by ISnoozable to allow requesting a snooze.
 */
namespace Tobii.EyeX.Interaction.Core
{
    public interface IKnowIfSnoozed
    {
        bool IsSnoozed { get;  }
    }
}
