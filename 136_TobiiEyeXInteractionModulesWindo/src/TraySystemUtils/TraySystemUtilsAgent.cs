/*
 * Supplies eye-tracking interactors for system tray flyout windows, acting as a window agent that
 * is not tied to a single window handle. GetInteractorsInRectangle first scans the given handles
 * for a CoreWindow whose title equals one of three localized names. If one matches, it hands that
 * handle to the worker, replaces the cached interactor list with the worker's current list, and
 * returns the cached interactors that intersect the search rectangle. Interactors and
 * GetInteractorById read that cache, so they reflect the last search that found a flyout. The
 * agent reports itself suspended while the touchpad manager does not require interactors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Interaction.Core.Localization;
using Tobii.EyeX.Interaction.Modules.WindowsCore.Common;
using Tobii.EyeX.Interaction.Core.Utils;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.TraySystemUtils
{
    internal class TraySystemUtilsAgent : WindowInteractorAgent
    {
        private readonly TraySystemUtilsWorker _traySystemUtilsWorker;

        private readonly ITouchpadManager _touchpadManager;

        private readonly IWindowInformation _windowInformation;

        private readonly List<string> _traySystemUtilsNames;

        private List<WindowsCoreInteractor> _elementsCache;
        

        public TraySystemUtilsAgent(TraySystemUtilsWorker traySystemUtilsWorker,
            WindowsLocalizedStrings windowsLocalizedStrings, 
            ITouchpadManager touchpadManager,
            IWindowInformation windowInformation): base("TraySystemUtils")
        {
            _traySystemUtilsWorker = traySystemUtilsWorker;

            _touchpadManager = touchpadManager;

            _windowInformation = windowInformation;

            // A window qualifies only when its exact window text equals one of these three
            // localized titles.
            _traySystemUtilsNames = new List<string> { windowsLocalizedStrings.BatteryInformationName, windowsLocalizedStrings.NetworkConnectionsName, windowsLocalizedStrings.DateAndTimeInformationName };

            // Starts empty, so Interactors and GetInteractorById return nothing, rather than
            // failing, before the first successful search.
            _elementsCache = new List<WindowsCoreInteractor>();

            // Gives the worker a back-reference to this agent during construction.
            _traySystemUtilsWorker.AssignAgent(this);
        }

        public override IEnumerable<WindowsCoreInteractor> Interactors
        {
            get { return _elementsCache; }
        }

        public override IntPtr WindowHandle
        {
            // Zero, because matching happens by class name and title in ContainsSysUtilsHandlers
            // rather than through a fixed window.
            get { return IntPtr.Zero; }
        }

        public override bool IsSuspended
        {
            get { return !_touchpadManager.RequiresInteractors; }
        }

        public override IEnumerable<WindowsCoreInteractor> GetInteractorsInRectangle(IEnumerable<IntPtr> windowHandles, Rectangle searchRectangle)
        {
            // When no matching flyout is among the handles, the cache keeps its previous contents
            // and the caller gets an empty list.
            if (!ContainsSysUtilsHandlers(windowHandles))
            {
                return new List<WindowsCoreInteractor>();
            }

            // Replaces the cache so that later GetInteractorById calls resolve ids against this
            // fresh list.
            _elementsCache = _traySystemUtilsWorker.GetInteractors();

            if (_elementsCache.Any())
            {
                return _elementsCache.Where(t => t.Bounds.IntersectsWith(searchRectangle)).ToList();
            }

            return new List<WindowsCoreInteractor>();
        }

        public override WindowsCoreInteractor GetInteractorById(string id)
        {
            // Yields null when the id is not in the most recently cached list.
            return _elementsCache.FirstOrDefault(t => t.Id == id);
        }

        public override void OnProcessAgentRegistered(int processId) { }

        public override void OnProcessAgentUnregistered(int processId) { }

        private bool ContainsSysUtilsHandlers(IEnumerable<IntPtr> windowHandles)
        {
            // Filters by class name first, then takes the first window whose text matches; when
            // none does, FirstOrDefault yields IntPtr.Zero, which the check below treats as "not
            // found".
            var sysUtilsHandle = windowHandles.Where(x => _windowInformation.GetWindowClassName(x) == "Windows.UI.Core.CoreWindow")
                                              .FirstOrDefault(x => _traySystemUtilsNames.Contains(_windowInformation.GetWindowText(x)));

            if (sysUtilsHandle != IntPtr.Zero)
            {
                // Stores the handle in the worker before GetInteractorsInRectangle asks the worker
                // for interactors.
                _traySystemUtilsWorker.SetHandler(sysUtilsHandle);
                return true;
            }

            return false;
        }
    }
}
