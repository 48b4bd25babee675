/*
 * Declares a pattern to read an element's nullable toggle state and toggle it, either blocking or
 * asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace Briteza.ElementDetection.Models.UIAutomation.Patterns.Toggle
{
    public interface ITogglePattern : IPattern
    {
        bool? IsToggled { get; }

        void Toggle();
        Task ToggleAsync(TimeSpan? timeout);
    }
}
