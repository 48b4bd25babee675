/*
 * Tracks one shell window, found by its window class and localized notification title, and turns
 * it into gaze interactors. Each query first checks that the window handle is still valid. It then
 * reads the window title to decide whether the window shows the action center, a toast
 * notification or neither, and asks the matching workers for interactors. The constructor hands
 * itself to all three workers, which later create their interactors through it. The collected list
 * is cached, so lookups by id and the Interactors property both see the result of the last
 * rectangle query.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Tobii.EyeX.Interaction.Core.Localization;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.ActionCenter
{
    internal class ActionCenterAgent : WindowInteractorAgent
    {
        private const string WindowsUiCoreCoreWindow = "Windows.UI.Core.CoreWindow";
        private readonly IUserSettings _userSettings;
        private readonly User32Facade _user32;
        private readonly IWindowInformation _windowInformation;
        private readonly ActionCenterDismissWorker _actionCenterDismissWorker;
        private readonly NotificationDismissWorker _notificationDismissWorker;
        private readonly ActionCenterFocusWorker _actionCenterFocusWorker;
        private readonly WindowsLocalizedStrings _windowsLocalizedStrings;
        private readonly NotificationDismissFeature _notifactionDismissFeature;

        private enum WindowMode
        {
            None,
            ActionCenter,
            NotificationWindow
        }

        /// <summary>
        /// Rebuilt on every GetInteractorsInRectangle call that finds a window, and null until the
        /// first such call, so Interactors and GetInteractorById reflect only the latest build.
        /// </summary>
        private List<WindowsCoreInteractor> _elementsCache;
        /// <summary>
        /// Zero means no window is known. Lookups run only while it is zero, and it is cleared when
        /// the window is destroyed or the process agent is unregistered.
        /// </summary>
        private IntPtr _actionCenterHandle;
        private bool _isSuspended;

        public ActionCenterAgent(IUserSettings userSettings,
                                 User32Facade user32,
                                 IWindowInformation windowInformation,
                                 ActionCenterDismissWorker actionCenterDismissWorker,
                                 NotificationDismissWorker notificationDismissWorker,
                                 ActionCenterFocusWorker actionCenterFocusWorker,
                                 WindowsLocalizedStrings windowsLocalizedStrings,
                                 NotificationDismissFeature notifactionDismissFeature)
            : base("ActionCenter")
        {
            _userSettings = userSettings;
            _user32 = user32;
            _windowInformation = windowInformation;

            _actionCenterDismissWorker = actionCenterDismissWorker;
            _notificationDismissWorker = notificationDismissWorker;
            _actionCenterFocusWorker = actionCenterFocusWorker;
            _notifactionDismissFeature = notifactionDismissFeature;
            _windowsLocalizedStrings = windowsLocalizedStrings;

            _elementsCache = null;

            // The workers need the agent before their first GetInteractors call, because they
            // create their interactors through it.
            _actionCenterDismissWorker.AssignAgent(this);
            _notificationDismissWorker.AssignAgent(this);
            _actionCenterFocusWorker.AssignAgent(this);
        }

        public override IEnumerable<WindowsCoreInteractor> Interactors => _elementsCache;

        public override IntPtr WindowHandle => _actionCenterHandle;

        public override bool IsSuspended => _isSuspended;

        public override IEnumerable<WindowsCoreInteractor> GetInteractorsInRectangle(IEnumerable<IntPtr> windowHandles, Rectangle searchRectangle)
        {
            // IsWindow catches a handle whose window has been destroyed since the last query; the
            // handle is cleared so that FindActionCenterHandle searches again.
            if (_actionCenterHandle == IntPtr.Zero || !_user32.IsWindow(_actionCenterHandle))
            {
                _actionCenterHandle = IntPtr.Zero;
                FindActionCenterHandle();
                if (_actionCenterHandle == IntPtr.Zero)
                    return new List<WindowsCoreInteractor>();
            }

            var windowMode = GetWindowMode(_actionCenterHandle);

            _elementsCache = new List<WindowsCoreInteractor>();
            // Order matters: the focus worker receives the list filled so far and uses the id of
            // its first element, which is the dismiss interactor when dismissal is enabled.
            // Dismiss and focus interactors appear only in ActionCenter mode and notification
            // interactors only in NotificationWindow mode, so the two groups never both fill.
            _elementsCache.AddRange(GetActionCenterDismissInteractors(windowHandles, searchRectangle, windowMode));
            _elementsCache.AddRange(GetActionCenterFocusInteractors(windowHandles, searchRectangle, windowMode, _elementsCache));
            _elementsCache.AddRange(GetNotificationWindowInteractors(windowHandles, searchRectangle, windowMode));

            if (_elementsCache == null || !_elementsCache.Any())
                return new List<WindowsCoreInteractor>();

            // The cache keeps every interactor, but only those whose bounds intersect the search
            // rectangle are returned.
            return _elementsCache.Where(t => t.Bounds.IntersectsWith(searchRectangle)).ToList();
        }

        public override WindowsCoreInteractor GetInteractorById(string id)
        {
            return _elementsCache.FirstOrDefault(t => t.Id == id);
        }

        public override void OnProcessAgentRegistered(int processId)
        {
            _actionCenterHandle = IntPtr.Zero;
            FindActionCenterHandle();
        }

        public override void OnProcessAgentUnregistered(int processId)
        {
            // Stops the focus worker and forgets the handle, so the next query or registration
            // searches for the window again.
            _actionCenterFocusWorker.Stop();
            _actionCenterHandle = IntPtr.Zero;
        }

        public override void OnQuery(IEnumerable<IntPtr> windowHandles)
        {
            if (_actionCenterHandle == IntPtr.Zero)
                FindActionCenterHandle();

            // The agent is suspended when none of the queried handles equals the tracked window.
            // For example, handles {A, B} with tracked window C give true, as does any list while
            // the handle is zero and zero is not in it. An empty list also gives true.
            _isSuspended = windowHandles.All(t => (IntPtr)t != WindowHandle);
        }

        private IEnumerable<WindowsCoreInteractor> GetActionCenterDismissInteractors(IEnumerable<IntPtr> windowHandles, Rectangle searchRectangle, WindowMode windowMode)
        {
            if (_userSettings.WindowsCore.ActionCenter.Dismiss.Enabled && windowMode == WindowMode.ActionCenter)
            {
                return _actionCenterDismissWorker.GetInteractors(_actionCenterHandle);
            }

            return new List<WindowsCoreInteractor>();
        }

        private IEnumerable<WindowsCoreInteractor> GetActionCenterFocusInteractors(IEnumerable<IntPtr> windowHandles, Rectangle searchRectangle, WindowMode windowMode, IEnumerable<WindowsCoreInteractor> actionCenterElement)
        {
            if (_userSettings.WindowsCore.ActionCenter.Focus.Enabled && windowMode == WindowMode.ActionCenter)
            {
                // When nothing has been collected yet (dismissal off), the focus worker receives
                // null instead of an id.
                if (actionCenterElement != null && actionCenterElement.Any())
                {
                    return _actionCenterFocusWorker.GetInteractors(_actionCenterHandle, actionCenterElement.First().Id);
                }
                else
                {
                    return _actionCenterFocusWorker.GetInteractors(_actionCenterHandle, null);
                }
            }

            return new List<WindowsCoreInteractor>();
        }

        private IEnumerable<WindowsCoreInteractor> GetNotificationWindowInteractors(IEnumerable<IntPtr> windowHandles, Rectangle searchRectangle, WindowMode windowMode)
        {
            // Gated by the running state of the notification dismiss feature, not by a user
            // setting.
            if (_notifactionDismissFeature.IsRunning && windowMode == WindowMode.NotificationWindow)
                return _notificationDismissWorker.GetInteractors(_actionCenterHandle);

            return new List<WindowsCoreInteractor>();
        }

        private WindowMode GetWindowMode(IntPtr windowHandle)
        {
            var windowText = _windowInformation.GetWindowText(windowHandle);

            // The comparison ignores case. A title that matches neither localized name yields
            // None, and then no worker produces interactors.
            if (string.Equals(windowText, _windowsLocalizedStrings.ActionCenterName, StringComparison.OrdinalIgnoreCase))
                return WindowMode.ActionCenter;

            if (string.Equals(windowText, _windowsLocalizedStrings.ToastNotificationName, StringComparison.OrdinalIgnoreCase))
                return WindowMode.NotificationWindow;

            return WindowMode.None;
        }

        private void FindActionCenterHandle()
        {
            if (_actionCenterHandle == IntPtr.Zero)
            {
                // Looks up a window by class name and the localized toast notification title; if
                // none exists, the handle stays zero.
                _actionCenterHandle = _user32.FindWindow(WindowsUiCoreCoreWindow, _windowsLocalizedStrings.ToastNotificationName);
            }
        }
    }
}
