/*
 * Snooze state contract: a flag with an async change event, Start and Stop, a timed Snooze, and
 * updates through SnoozeSettings.
 */
using Microsoft.VisualStudio.Threading;
using System;
using System.Threading.Tasks;
using Tobii.Experience.Streaming.Domain.Features;

namespace Tobii.Experience.Streaming.Domain.Snooze
{
    internal interface ISnoozePredicate
    {
        bool IsSnoozed { get; }
        event AsyncEventHandler<bool> SnoozedChanged;
        void Start();
        void Stop();
        Task Snooze(TimeSpan snoozeDuration);
        void UpdateSettings(SnoozeSettings settings);
    }
}
