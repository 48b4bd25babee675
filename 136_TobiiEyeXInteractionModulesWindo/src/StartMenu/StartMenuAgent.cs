/*
 * Supplies gaze interactors for the Start menu window and hands discovery and UI Automation
 * tracking to a StartMenuWorker. When the process agent registers, the agent finds the Start menu
 * window by class and localized title and passes it to the worker. Each rectangle query subscribes
 * the worker if needed, caches its interactors and re-arms a timeout that stops the worker.
 * Unregistering the process also stops the worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Interaction.Core.Localization;
using Tobii.EyeX.Interaction.Core.Utils;
namespace Tobii.EyeX.Interaction.Modules.WindowsCore.StartMenu
{
    internal class StartMenuAgent : WindowInteractorAgent
    {
        private readonly StartMenuWorker _startMenuWorker;
        private readonly IThrottledInvoker _windowCloseTimeout;
        private readonly User32Facade _user32;
        private readonly WindowsLocalizedStrings _windowsLocalizedStrings;
        private IntPtr _startMenuHwnd;
        /// <summary>
        /// Delay in ms given to the close timeout before StopWorker runs.
        /// </summary>
        private const int WindowCloseDelay = 500;
        /// <summary>
        /// Null until the first subscribed query. Interactors and GetInteractorById then read the
        /// list as it was last fetched.
        /// </summary>
        private List<WindowsCoreInteractor> _elementsCache;

        public StartMenuAgent(StartMenuWorker startMenuWorker, IThrottledInvoker windowCloseTimeout, User32Facade user32, WindowsLocalizedStrings windowsLocalizedStrings)
            : base("StartMenu")
        {
            _startMenuWorker = startMenuWorker;
            _windowCloseTimeout = windowCloseTimeout;
            _user32 = user32;
            _windowsLocalizedStrings = windowsLocalizedStrings;
            _elementsCache = null;
            // The worker creates interactors through this agent, so the two are linked at
            // construction.
            _startMenuWorker.AssignAgent(this);
        }

        public override IntPtr WindowHandle
        {
            get { return _startMenuHwnd; }
        }

        public override IEnumerable<WindowsCoreInteractor> Interactors
        {
            get { return _elementsCache; }
        }

        public override IEnumerable<WindowsCoreInteractor> GetInteractorsInRectangle(IEnumerable<IntPtr> windowHandles, Rectangle searchRectangle)
        {
            _windowCloseTimeout.Reset();
            if (!_startMenuWorker.IsSubscribed)
            {
                _startMenuWorker.InitializeWorker();
            }

            // Subscription may not have happened yet or may have failed to find the window. In
            // either case this query returns an empty list and the next query tries again.
            if (!_startMenuWorker.IsSubscribed)
            {
                return new List<WindowsCoreInteractor>();
            }

            _elementsCache = _startMenuWorker.GetInteractors();
            _windowCloseTimeout.Trigger(StopWorker, WindowCloseDelay, TriggerMethod.MinimumDelay);

            if (_elementsCache != null && _elementsCache.Any())
            {
                // Only interactors whose bounds intersect the search rectangle are returned, as a
                // new list.
                return _elementsCache.Where(t => t.Bounds.IntersectsWith(searchRectangle)).ToList();
            }

            return new List<WindowsCoreInteractor>();
        }

        public override void OnProcessAgentRegistered(int processId)
        {
            _startMenuHwnd = _user32.FindWindow("Windows.UI.Core.CoreWindow", _windowsLocalizedStrings.StartName);
            _startMenuWorker.SetStartMenuHandler(_startMenuHwnd);
        }

        public override void OnProcessAgentUnregistered(int processId)
        {
            _startMenuWorker.Stop();
        }

        public override WindowsCoreInteractor GetInteractorById(string id)
        {
            // Falls back to the worker's highlighted interactor when the id is not in the cache.
            return _elementsCache.FirstOrDefault(t => t.Id == id) ?? _startMenuWorker.HighlightedInteractor;
        }

        internal void StopWorker()
        {
            _startMenuWorker.Stop();
        }

        protected override void DisposeManagedResources()
        {
            if (_windowCloseTimeout != null)
            {
                _windowCloseTimeout.Dispose();
            }
        }
    }
}
