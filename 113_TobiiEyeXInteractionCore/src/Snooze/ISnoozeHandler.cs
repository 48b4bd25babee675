/*
 * Starts snoozes for clients and raises events when a snooze starts, ends or has its time
 * increased.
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
