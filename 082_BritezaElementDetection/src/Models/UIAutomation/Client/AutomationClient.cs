/*
 * Wraps the Windows UI Automation COM object in a process-wide singleton that is created on first
 * use. Construction tries the newer automation class and falls back to the older one, keeping the
 * result as the base object. GetNativeAutomation casts that object to newer interface versions on
 * demand and caches each successful cast by type. The timeout and option properties go through
 * those casts, while lookups by handle or point wrap native results in AutomationElement. FindAll
 * walks the control-view tree depth first from a root, and callers can filter children and stop
 * early by result count and elapsed time.
 */
namespace Briteza.ElementDetection.Models.UIAutomation.Client
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;
    using System.Threading.Tasks;
    using Interop.UIAutomationClient;
    using Briteza.ElementDetection.Models.UIAutomation.Element;
    using Briteza.ElementDetection.Models.UIAutomation.Mapping;
    using Utils;
    using Utils.Extensions;
    using ConnectionRecoveryBehaviorOptions = Briteza.ElementDetection.Models.UIAutomation.Mapping.ConnectionRecoveryBehaviorOptions;
    using CoalesceEventsOptions = Briteza.ElementDetection.Models.UIAutomation.Mapping.CoalesceEventsOptions;

    public class AutomationClient : IAutomationClient
    {
        /// <summary>
        /// Backing field for Instance, filled the first time that property is read.
        /// </summary>
        private static IAutomationClient _instance;

        /// <summary>
        /// The COM object created in Initialize; every version-specific interface handed out by
        /// GetNativeAutomation is a cast of this one object.
        /// </summary>
        private IUIAutomation _baseNativeAutomation;

        /// <summary>
        /// Cache of successful casts keyed by interface type; Initialize seeds it with the
        /// IUIAutomation entry.
        /// </summary>
        private readonly IDictionary<Type, IUIAutomation> _nativeAutomations;

        /// <summary>
        /// Private, so instances come only through Instance; the dictionary has to exist before
        /// Initialize adds to it.
        /// </summary>
        private AutomationClient()
        {
            _nativeAutomations = new Dictionary<Type, IUIAutomation>();

            Initialize();
        }

        /// <summary>
        /// If construction throws, the field stays null and the next read tries again.
        /// </summary>
        public static IAutomationClient Instance => _instance ?? (_instance = new AutomationClient());

        public IUIAutomation NativeAutomation => _baseNativeAutomation;

        public TimeSpan TransactionTimeout
        {
            // TransactionTimeout exists only on IUIAutomation2, so this throws
            // NotSupportedException when the base object lacks it; the native value is in
            // milliseconds.
            get => NativeActionHelper.Invoke(() => TimeSpan.FromMilliseconds(GetNativeAutomation<IUIAutomation2>().TransactionTimeout));
            // The cast to uint drops fractions of a millisecond, so 1.5 ms is stored as 1.
            set => NativeActionHelper.Invoke(() => GetNativeAutomation<IUIAutomation2>().TransactionTimeout = (uint)value.TotalMilliseconds);
        }

        public TimeSpan ConnectionTimeout
        {
            get => NativeActionHelper.Invoke(() => TimeSpan.FromMilliseconds(GetNativeAutomation<IUIAutomation2>().ConnectionTimeout));
            set => NativeActionHelper.Invoke(() => GetNativeAutomation<IUIAutomation2>().ConnectionTimeout = (uint)value.TotalMilliseconds);
        }

        public ConnectionRecoveryBehaviorOptions ConnectionRecoveryBehavior
        {
            // Both options live on IUIAutomation6; FromNative and ToNative translate between the
            // native enums and the local two-state enums.
            get => NativeActionHelper.Invoke(() => GetNativeAutomation<IUIAutomation6>().ConnectionRecoveryBehavior.FromNative());
            set => NativeActionHelper.Invoke(() => GetNativeAutomation<IUIAutomation6>().ConnectionRecoveryBehavior = value.ToNative());
        }

        public CoalesceEventsOptions CoalesceEvents
        {
            get => NativeActionHelper.Invoke(() => GetNativeAutomation<IUIAutomation6>().CoalesceEvents.FromNative());
            set => NativeActionHelper.Invoke(() => GetNativeAutomation<IUIAutomation6>().CoalesceEvents = value.ToNative());
        }

        /// <summary>
        /// Example: asking for IUIAutomation6 after only the older class was created makes the cast
        /// yield null and throws. A failed cast is never cached, so every later request retries the
        /// cast and throws again.
        /// </summary>
        public T GetNativeAutomation<T>() where T : class, IUIAutomation
        {
            var automationType = typeof(T);

            if (_nativeAutomations.ContainsKey(automationType))
            {
                return _nativeAutomations[automationType] as T;
            }

            var nativeAutomation = _baseNativeAutomation as T;

            if (nativeAutomation == null)
            {
                throw new NotSupportedException($"{automationType} is not supported!");
            }

            _nativeAutomations[automationType] = nativeAutomation;

            return nativeAutomation;
        }

        public IAutomationElement GetRootElement()
        {
            return NativeActionHelper.Invoke(() => new AutomationElement(_baseNativeAutomation.GetRootElement()));
        }

        public async Task<IAutomationElement> GetRootElementAsync()
        {
            // Runs the synchronous GetRootElement through NativeActionHelper.InvokeAsync.
            return await NativeActionHelper.InvokeAsync<IAutomationElement>(GetRootElement);
        }

        public IAutomationElement FromHandle(IntPtr handle)
        {
            var nativeElement = NativeActionHelper.Invoke(() => NativeAutomation.ElementFromHandle(handle));

            // A null native result gives null rather than a wrapper, so callers must check for it.
            return nativeElement == null ? null : new AutomationElement(nativeElement);
        }

        public async Task<IAutomationElement> FromHandleAsync(IntPtr handle)
        {
            return await NativeActionHelper.InvokeAsync(() => FromHandle(handle));
        }

        public IAutomationElement FromPoint(Point point)
        {
            // ToNative converts the System.Drawing point into the native point type that
            // ElementFromPoint expects.
            var nativeElement = NativeActionHelper.Invoke(() => NativeAutomation.ElementFromPoint(point.ToNative()));

            return nativeElement == null ? null : new AutomationElement(nativeElement);
        }

        public async Task<IAutomationElement> FromPointAsync(Point point)
        {
            return await NativeActionHelper.InvokeAsync(() => FromPoint(point));
        }

        /// <summary>
        /// continueCondition receives the current result count and elapsed milliseconds, and
        /// returning false stops the search at that level. childCondition decides which children
        /// are collected but not which ones are descended into. A null root returns an empty array.
        /// </summary>
        public IEnumerable<IAutomationElement> FindAll(IAutomationElement root,
            Func<int, long, bool> continueCondition = null, Func<IAutomationElement, bool> childCondition = null)
        {
            if (root == null)
            {
                return Array.Empty<IAutomationElement>();
            }

            List<IUIAutomationElement> elements = new List<IUIAutomationElement>();

            // ControlViewWalker restricts the walk to elements in the control view.
            var treeWalker = NativeAutomation.ControlViewWalker;

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            // One stopwatch is shared by the whole recursion, so the elapsed time passed to
            // continueCondition covers the entire search.
            FindAllInternal(treeWalker, root.NativeAutomationElement, elements, stopwatch, continueCondition, childCondition);
            stopwatch.Stop();

            // Select is deferred, so a new set of AutomationElement wrappers is created each time
            // the returned sequence is enumerated.
            return elements.Select(automationElement => new AutomationElement(automationElement));
        }

        public async Task<IEnumerable<IAutomationElement>> FindAllAsync(IAutomationElement root,
            Func<int, long, bool> continueCondition = null, Func<IAutomationElement, bool> childCondition = null)
        {
            return await NativeActionHelper.InvokeAsync(() => FindAll(root, continueCondition, childCondition));
        }

        private void FindAllInternal(IUIAutomationTreeWalker treeWalker, IUIAutomationElement root, ICollection<IUIAutomationElement> results, Stopwatch stopwatch, Func<int, long, bool> continueCondition, Func<IAutomationElement, bool> childCondition)
        {
            if (root == null)
                return;

            // Get first child
            var child = treeWalker.GetFirstChildElement(root);

            // Enumerate children
            while (child != null)
            {
                // A child that childCondition rejects is still recursed into below, so its
                // matching descendants can still be collected.
                if (childCondition == null || childCondition(new AutomationElement(child)))
                {
                    results.Add(child);
                }

                // The check runs after each child is counted, and false breaks only this level's
                // loop. The parent level then moves to its next sibling, which may be added before
                // the parent's own check breaks. With a limit of count < 10, the results can
                // therefore end above 10.
                if (continueCondition != null && !continueCondition(results.Count, stopwatch.ElapsedMilliseconds))
                {
                    break;
                }

                // Depth first: a child's whole subtree is visited before its next sibling.
                FindAllInternal(treeWalker, child, results, stopwatch, continueCondition, childCondition);

                // Get the next child
                child = treeWalker.GetNextSiblingElement(child);
            }
        }

        private void Initialize()
        {
            try
            {
                // If creating CUIAutomation8Class throws, the catch builds CUIAutomationClass
                // instead; if that also throws, the exception leaves the constructor.
                var nativeAutomation = new CUIAutomation8Class();
                _nativeAutomations.Add(typeof(IUIAutomation), nativeAutomation);
                _baseNativeAutomation = nativeAutomation;
            }
            catch (Exception)
            {
                var nativeAutomation = new CUIAutomationClass();
                _nativeAutomations.Add(typeof(IUIAutomation), nativeAutomation);
                _baseNativeAutomation = nativeAutomation;
            }

            if (_baseNativeAutomation == null)
            {
                throw new NotSupportedException("Failed to initialize UI Automation!");
            }
        }
    }
}
