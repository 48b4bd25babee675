/*
 * Contract for the UI Automation client. It gives access to the native automation object and its
 * version-specific casts, and to timeout, recovery and coalescing settings. It also covers lookup
 * of the root element or the element at a window handle or screen point, and a filtered tree
 * search, with Task forms of each lookup.
 */
namespace Briteza.ElementDetection.Models.UIAutomation.Client
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Threading.Tasks;
    using Interop.UIAutomationClient;
    using Element;
    using Mapping;
    using ConnectionRecoveryBehaviorOptions = Briteza.ElementDetection.Models.UIAutomation.Mapping.ConnectionRecoveryBehaviorOptions;
    using CoalesceEventsOptions = Briteza.ElementDetection.Models.UIAutomation.Mapping.CoalesceEventsOptions;

    public interface IAutomationClient
    {
        IUIAutomation NativeAutomation { get; }

        TimeSpan TransactionTimeout { get; set; }

        TimeSpan ConnectionTimeout { get; set; }

        ConnectionRecoveryBehaviorOptions ConnectionRecoveryBehavior { get; set; }

        CoalesceEventsOptions CoalesceEvents { get; set; }

        /// <summary>
        /// T must be an interface the base automation object implements; otherwise the call fails.
        /// </summary>
        T GetNativeAutomation<T>() where T : class, IUIAutomation;

        IAutomationElement GetRootElement();

        Task<IAutomationElement> GetRootElementAsync();

        IAutomationElement FromHandle(IntPtr handle);

        Task<IAutomationElement> FromHandleAsync(IntPtr handle);

        IAutomationElement FromPoint(Point point);

        Task<IAutomationElement> FromPointAsync(Point point);

        /// <summary>
        /// continueCondition takes the count of results so far and the elapsed milliseconds, and
        /// the search stops when it returns false. childCondition chooses which visited elements
        /// are returned. Either may be null.
        /// </summary>
        IEnumerable<IAutomationElement> FindAll(
            IAutomationElement root,
            Func<int, long, bool> continueCondition = null,
            Func<IAutomationElement, bool> childCondition = null);

        Task<IEnumerable<IAutomationElement>> FindAllAsync(
            IAutomationElement root,
            Func<int, long, bool> continueCondition = null,
            Func<IAutomationElement, bool> childCondition = null);
    }
}
