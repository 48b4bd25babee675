using System;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Common.Utils
{
    /// <summary>
    /// Runs the last action given to <see cref="Trigger"/> once, after a delay.
    /// </summary>
    public interface IThrottledInvoker : IDisposable
    {
        bool IsRunning { get; }

        void Trigger(Action toExecute, TriggerMethod method = TriggerMethod.Delay, int? delay = null);

        void Reset();
    }
}
