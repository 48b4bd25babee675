/*
 * Collects the visible buttons and hyperlinks inside a given system tray utility window. Each gets
 * a delayed gaze-aware behavior that moves focus to the element looked at. A new handle triggers a
 * rescan, and the resulting list is swapped in under a lock that also guards the gaze callback's
 * lookup. The cache request for bounding rectangles is built once, reused by every scan and
 * disposed with the worker.
 */
namespace Tobii.EyeX.Interaction.Modules.WindowsCore.TraySystemUtils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Tobii.Interaction;
    using Tobii.Interaction.Framework;
    using Tobii.Tech.NETCommon.Mathematics;
    using Settings.Configuration;
    using Tobii.EyeX.Automation;
    using Tobii.Tech.NETCommon.ClrExtensions;

    // ReSharper disable once ClassNeverInstantiated.Global
    internal class TraySystemUtilsWorker : DisposableBaseWithoutFinalizer
    {
        private readonly IUserSettings _userSettings;

        private readonly object _interactorsListLock = new object();
        private readonly CacheRequest _cacheRequest;
        /// <summary>
        /// Handle last passed to SetHandler. While it is zero, scans return empty lists.
        /// </summary>
        private IntPtr _currentTraySystemUtilHandler;
        private List<WindowsCoreInteractor> _interactors;
        private WindowInteractorAgent _agent;

        public TraySystemUtilsWorker(IUserSettings userSettings)
        {
            _userSettings = userSettings;
            _interactors = new List<WindowsCoreInteractor>();
            _cacheRequest = new CacheRequest();
            _cacheRequest.Add(AutomationElementWrapper.BoundingRectangleProperty);
        }

        public void AssignAgent(WindowInteractorAgent agent)
        {
            _agent = agent;
        }

        internal void SetHandler(IntPtr traySystemUtilHandler)
        {
            // Passing the current handle again does nothing, so a rescan of the same window has to
            // go through FindInteractors.
            if (_currentTraySystemUtilHandler == traySystemUtilHandler) return;

            _currentTraySystemUtilHandler = traySystemUtilHandler;
            FindInteractors();
        }

        internal void FindInteractors()
        {
            // The scan runs outside the lock and only the swap is locked. GetInteractors and gaze
            // callbacks therefore wait only for the swap, not for the automation search.
            var interactors = DoFindInteractors();
            lock(_interactorsListLock)
            {
                _interactors = interactors;
            }
        }

        internal List<WindowsCoreInteractor> GetInteractors()
        {
            lock (_interactorsListLock)
            {
                return _interactors;
            }
        }

        #region Dispose

        protected override void DisposeManagedResources()
        {
            _cacheRequest?.Dispose();
            base.DisposeManagedResources();
        }

        #endregion


        #region Private methods

        private List<WindowsCoreInteractor> DoFindInteractors()
        {
            if (_currentTraySystemUtilHandler == IntPtr.Zero)
            {
                return new List<WindowsCoreInteractor>();
            }

            var root = AutomationElementWrapper.FromHandleWithoutCache(_currentTraySystemUtilHandler);
            // The root window is given focus before its descendants are searched.
            root.SetFocus();

            // inside this handle get all the elements
            var interactors = root.FindAllWithCaching(TreeScope.Descendants,
                new AndCondition(new PropertyCondition(AutomationElementWrapper.IsOffscreenProperty, false),
                    new OrCondition(new PropertyCondition(AutomationElementWrapper.ControlTypeProperty, ControlType.Button),
                    new PropertyCondition(AutomationElementWrapper.ControlTypeProperty, ControlType.Hyperlink))), _cacheRequest)
                .Cast<AutomationElementWrapper>()
                .Select(child => _agent.CreateInteractor(child.Cached.BoundingRectangle, _currentTraySystemUtilHandler, automationElement: child))
                .ToList();

            // One behavior is shared by all interactors of this scan; its delay comes from
            // settings, in milliseconds.
            var gazeAwareBehavior = new GazeAwareBehavior(GazeAwareMode.Delayed, TimeSpan.FromMilliseconds(_userSettings.WindowsCore.SystemTrayUtils.GazeAwareDelay)).HasGaze(OnGazeChanged);
            interactors.ForEach(x => x.AddBehavior(gazeAwareBehavior));

            return interactors;
        }

        private void OnGazeChanged(string interactorid)
        {
            lock (_interactorsListLock)
            {
                // Runs under the same lock as the swap, so the id is resolved against one complete
                // list. Ids from a replaced list are ignored.
                var interactor = _interactors.FirstOrDefault(c => c.Id == interactorid);
                if (interactor == null)
                {
                    return; //Interactor not present in the current agent
                }

                try
                {
                    // Access and availability failures are swallowed, leaving focus where it was.
                    interactor.AutomationElement.SetFocus();
                }
                catch (UnauthorizedAccessException)
                {
                    //The element is not accessible.
                }
                catch (ElementNotAvailableException)
                {
                    //The element is not accessible
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    //The element is not accessible
                }
            }
        }
        #endregion
    }
}
