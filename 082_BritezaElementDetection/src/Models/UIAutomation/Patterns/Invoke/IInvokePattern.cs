/*
 * Declares a pattern to invoke an element, either blocking or as a task with an optional timeout.
 */
using System;
using System.Threading.Tasks;

namespace Briteza.ElementDetection.Models.UIAutomation.Patterns.Invoke
{
    public interface IInvokePattern : IPattern
    {
        void Invoke();
        Task InvokeAsync(TimeSpan? timeout);
    }
}
