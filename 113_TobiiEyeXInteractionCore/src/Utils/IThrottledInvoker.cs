/*
 * Contract for one-shot delayed execution: each Trigger replaces the pending action, and
 * TriggerMethod decides whether a repeat trigger restarts the wait or keeps the current due time.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public enum TriggerMethod
    {
        Delay,
        IgnoreIfAlreadyTriggered
    }

    public interface IThrottledInvoker : IDisposable
    {
        bool IsRunning { get; }
        bool TryStop();
        void Trigger(Action toExecute, int delay, TriggerMethod method = TriggerMethod.Delay);
        void Trigger(Action toExecute, TimeSpan delay, TriggerMethod method = TriggerMethod.Delay);
        void Reset();
    }    
}
