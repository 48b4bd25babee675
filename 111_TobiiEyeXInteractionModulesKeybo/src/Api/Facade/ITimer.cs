/*
 * Timer abstraction that raises Tick each Interval while enabled, with explicit start and stop.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade
{
    public interface ITimer
    {
        event EventHandler Tick;
        TimeSpan Interval { get; set; }
        bool IsEnabled { get; set; }

        void StartTimer();
        void StopTimer();
    }
}
