/*
 * Declares a pattern to read an element's nullable expanded state and to expand or collapse it,
 * either blocking or as a task with an optional timeout.
 */
using System;
using System.Threading.Tasks;

namespace Briteza.ElementDetection.Models.UIAutomation.Patterns.ExpandCollapse
{
    public interface IExpandCollapsePattern : IPattern
    {
        bool? IsExpanded { get; }

        void Expand();
        Task ExpandAsync(TimeSpan? timeout);

        void Collapse();
        Task CollapseAsync(TimeSpan? timeout);
    }
}
