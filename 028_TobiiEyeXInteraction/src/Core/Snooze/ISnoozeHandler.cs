/*
 * Snooze contract: started, ended and time-increased events, a current IsSnoozed flag, and a
 * Snooze request that returns a bool.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.Snooze
{
    public interface ISnoozeHandler
    {
        event EventHandler SnoozeStarted;
        event EventHandler SnoozeEnded;
        event EventHandler SnoozeTimeIncreased;

        bool IsSnoozed { get; }

        bool Snooze(SnoozeClientInfo client);
    }
}
