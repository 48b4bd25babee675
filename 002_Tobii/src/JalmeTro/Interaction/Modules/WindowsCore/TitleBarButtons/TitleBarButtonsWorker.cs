using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Tobii.JalmeTro.Automation;
using Tobii.JalmeTro.Interaction.Core.Input;
using Tobii.JalmeTro.Interaction.Core.Win32;
using Tobii.JalmeTro.Interaction.Settings.Configuration;
using Tobii.JalmeTro.Interaction.TemporaryCommon;
using Tobii.Interaction;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.JalmeTro.Interaction.Modules.WindowsCore.TitleBarButtons
{
    /// <summary>
    /// The TitleBarButtonsWorker is responsible for creating interactors for
    /// the buttons of the title bar of the current foreground window.
    /// <para>
    /// Universal Apps are searched through UI Automation, all other windows are
    /// queried for their title bar information with WM_GETTITLEBARINFOEX.
    /// The interactors are created by the assigned <see cref="WindowInteractorAgent"/>.
    /// </para> 
    /// </summary>
    internal class TitleBarButtonsWorker
    {
        /// <summary>
        /// This message is sent to retrieve the title bar information using a <see cref="TITLEBARINFOEX"/> structure. 
        /// </summary>
        private const int WM_GETTITLEBARINFOEX = 0x033F;

        /// <summary>
        /// The sum of all subelements of a window, which make it inaccessible for interactions (and correspondingly
        /// represents an invisible or disabled window).
        /// See msdn documentation @https://msdn.microsoft.com/en-us/library/windows/desktop/dd318521.aspx
        /// </summary>
        private enum RgState : uint
        {
            STATE_SYSTEM_UNAVAILABLE = 0x00000001,
            STATE_SYSTEM_INVISIBLE = 0x00008000,
            STATE_SYSTEM_OFFSCREEN = 0x00010000
        }

        /// <summary>
        /// The TITLEBARINFOEX structure contains information about the title bar. 
        /// See msdn documentation @https://msdn.microsoft.com/en-us/library/windows/desktop/dn742485.aspx
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct TITLEBARINFOEX
        {
            /// <summary>
            /// The size of this structure, in bytes.
            /// </summary>
            public int cbSize;

            /// <summary>
            /// Coordinates for the title bar.
            /// </summary>
            public Win32Rect rcTitleBar;

            /// <summary>
            /// The states of the title bar itself (element 0) and of its elements.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public UInt32[] rgstate;

            /// <summary>
            /// This is like rgstate, but for storing the bounding rectangles for each of the elements.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public Win32Rect[] rgrect;
        };

        private readonly User32Facade _user32;
        private readonly IInputEmulationProvider _inputEmulationProvider;
        private readonly IUserSettings _userSettings;
        private readonly IWindowLocator _windowLocator;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly IThrottledInvoker _invalidationTimeoutInvoker;
        private readonly IStatisticsRecorder _statisticsRecorder;

        /// <summary>
        /// Invalidating the interactors is a locking process.
        /// </summary>
        private bool _isValidating;

        /// <summary>
        /// The agent that creates the interactors for the found title bar buttons.
        /// </summary>
        private WindowInteractorAgent _agent;

        /// <summary>
        /// Used to protect the _titleBarButtons list which is accessed
        /// from both UI and non-UI threads.
        /// </summary>
        private readonly object _invalidateInteractorsLockObject = new object();
        /// <summary>
        /// Stores the titlebar buttons of the last foreground window.
        /// </summary>
        private List<WindowsCoreInteractor> _titleBarButtons = new List<WindowsCoreInteractor>();

        public TitleBarButtonsWorker(User32Facade user32, IInputEmulationProvider inputEmulationProvider,
            IUserSettings userSettings, IWindowLocator windowLocator, IEyeTrackingScreenProvider eyeTrackingScreenProvider, IThrottledInvoker invalidationTimeoutInvoker, IStatisticsRecorder statisticsRecorder)
        {
            _user32 = user32;
            _inputEmulationProvider = inputEmulationProvider;
            _userSettings = userSettings;
            _windowLocator = windowLocator;
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _invalidationTimeoutInvoker = invalidationTimeoutInvoker;
            _statisticsRecorder = statisticsRecorder;
        }

        /// <summary>
        /// Searches for the title bar buttons of the current foreground window and stores them as interactors.
        /// Further invalidations are ignored until the configured pause has elapsed.
        /// </summary>
        public void InvalidateInteractors()
        {
            lock (_invalidateInteractorsLockObject)
            {
                // While the flag is set, calls return without searching and GetInteractors keeps
                // handing out the list from the last completed search.
                if (_isValidating)
                {
                    return;
                }
                _isValidating = true;

                // The list is replaced rather than modified, so a caller that already holds the
                // previous list from GetInteractors keeps seeing it unchanged.
                _titleBarButtons = DoInvalidateInteractors();

                // The flag is cleared only by the throttled invoker after the configured pause, so
                // at most one search runs per pause. The callback writes the flag without taking
                // the lock.
                _invalidationTimeoutInvoker.Trigger(() => { _isValidating = false; }, _userSettings.WindowsCore.TitleBar.PauseBetweenInvalidation);
            }
        }

        /// <summary>
        /// Assigns the agent that creates the interactors for the found title bar buttons.
        /// </summary>
        public void AssignAgent(WindowInteractorAgent agent)
        {
            _agent = agent;
        }

        /// <summary>
        /// Returns the titlebar interactors that was used for the last detection.
        /// </summary>
        internal List<WindowsCoreInteractor> GetInteractors()
        {
            lock (_invalidateInteractorsLockObject)
            {
                // The lock only guards the read of the field. The returned list itself is shared,
                // and callers must not modify it.
                return _titleBarButtons;
            }
        }

        /// <summary>
        /// Main function that searches for the title bar buttons of the foreground window and creates their interactors.
        /// </summary>
        private List<WindowsCoreInteractor> DoInvalidateInteractors()
        {
            var foregroundWindowHandle = _user32.GetForegroundWindow();

            var result = new List<WindowsCoreInteractor>();

            // With no foreground window there is nothing to search, and an empty list is returned.
            if (foregroundWindowHandle == IntPtr.Zero) return result;

            // Storing the main app window's coordinates.
            Win32Rect mainAppWindowSize = new Win32Rect();
            _user32.GetWindowRect(foregroundWindowHandle, ref mainAppWindowSize);

            // The window rectangle is turned into corner points. For example, Left 100, Top 50,
            // Right 900, Bottom 650 gives the corners (100,50) and (900,650).
            bool intersects = _eyeTrackingScreenProvider.TrackedScreen().DeviceBounds.IntersectsWith(new Rectangle(new Vector2(mainAppWindowSize.Left, mainAppWindowSize.Top), new Vector2(mainAppWindowSize.Right, mainAppWindowSize.Bottom)));
            // Windows that lie entirely off the tracked screen get no interactors.
            if (!intersects) return result;

            // Behavior that reacts to the activation of a title bar button.
            var onActivation = new ActivatableBehavior(false, false).WhenActivated(OnActivated);

            // UI Automation is used for app-container windows and the title bar message for all
            // others. In both paths _agent must already be assigned, otherwise CreateInteractor is
            // called on null.
            result = _windowLocator.IsWindowModernUiAppContainer(foregroundWindowHandle, false)
                ? GetTitleBarButtonsForUniversalApps(foregroundWindowHandle)
                : GetTitleBarButtonsForWin32Apps(foregroundWindowHandle);

            // All buttons share one behavior instance, and OnActivated later tells them apart by
            // interactor id.
            result.ForEach(x => x.AddBehavior(onActivation));

            return result;
        }

        /// <summary>
        /// Creates interactors for title bar buttons in Universal Apps.
        /// <para>
        /// Universal Apps consist of a core window (class name
        /// Windows.UI.Core.CoreWindow), which is capable of receiving messages (in contrast to the app window itself),
        /// and a child window which displays the content. 
        /// </para>
        /// </summary>
        private List<WindowsCoreInteractor> GetTitleBarButtonsForUniversalApps(IntPtr mainWindowHandle)
        {
            try
            {
                // We get a wrapper for the main window of the universal app.
                var element = AutomationElementWrapper.FromHandleWithoutCache(mainWindowHandle);

                // We set a cache request from which we want to retrieve the properties bounding rectangle and
                // the native window handle immediately after the search.
                var cacheRequest = new CacheRequest();
                cacheRequest.Add(AutomationElementWrapper.BoundingRectangleProperty);
                cacheRequest.Add(AutomationElementWrapper.NativeWindowHandleProperty);

                // To find the specific universal app window, we have to move one hierarchy level deeper to the
                // specific universal app window. We set a "AndCondition", which is a search expression, based
                // on the properties control type (must be a window type) and class name of the app (stored in WindowsUiCoreWindowClassName).
                // Then we search for the window in the main window's children (TreeScope.Children) with the cache request we set up before.
                var realAppWindow = element.FindFirst(TreeScope.Children, new AndCondition(new PropertyCondition(AutomationElementWrapper.ControlTypeProperty, ControlType.Window),
                    new PropertyCondition(AutomationElementWrapper.ClassNameProperty, WindowsUiCoreWindowClassName)), cacheRequest);

                if (realAppWindow == null) return new List<WindowsCoreInteractor>();
                // The buttons are searched under the main window, but their interactors are bound
                // to the core window's handle.
                var realAppWindowHandle = new IntPtr(realAppWindow.Cached.NativeWindowHandle);

                // Finally we query the title bar buttons of the universal app in question.
                return element.FindAllWithCaching(TreeScope.Children, new PropertyCondition(AutomationElementWrapper.ControlTypeProperty, ControlType.Button), cacheRequest).Cast<AutomationElementWrapper>()
                    .Select(child => _agent.CreateInteractor(child.Cached.BoundingRectangle, realAppWindowHandle, null, child)).ToList();
            }
            // For some reason, sometimes exceptions get thrown in innocent interactor searches.
            catch (NullReferenceException)
            {
                return new List<WindowsCoreInteractor>();
            }
            catch (UnauthorizedAccessException)
            {
                return new List<WindowsCoreInteractor>();
            }
            catch (ElementNotAvailableException)
            {
                return new List<WindowsCoreInteractor>();
            }
            catch (COMException)
            {
                return new List<WindowsCoreInteractor>();
            }
        }


        /// <summary>
        /// Sends WM_GETTITLEBARINFOEX to the window and creates interactors for
        /// the accessible title bar buttons it reports.
        /// </summary>
        private List<WindowsCoreInteractor> GetTitleBarButtonsForWin32Apps(IntPtr mainWindowHandle)
        {
            var result = new List<WindowsCoreInteractor>();

            var tbi = new TITLEBARINFOEX();
            // cbSize must hold the marshalled size so that the window knows which structure layout
            // it is filling.
            tbi.cbSize = Marshal.SizeOf(typeof(TITLEBARINFOEX));

            var ptitlebarinfoex = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TITLEBARINFOEX)));
            // The buffer is filled from tbi first so that cbSize is already in unmanaged memory
            // when the message is sent.
            Marshal.StructureToPtr(tbi, ptitlebarinfoex, true);
            _user32.SendMessage(mainWindowHandle, WM_GETTITLEBARINFOEX, IntPtr.Zero, ptitlebarinfoex);

            // The result is read back from the buffer. The buffer is freed on both return paths
            // below.
            tbi = (TITLEBARINFOEX)Marshal.PtrToStructure(ptitlebarinfoex, typeof(TITLEBARINFOEX));

            // Check if one of the values in rgstate[0] (the title bar info) marks the title bar as inaccessible.
            foreach (var test in Enum.GetValues(typeof(RgState)))
            {
                // Each flag is tested as a full mask. A title bar that is unavailable, invisible
                // or offscreen yields no buttons.
                if ((tbi.rgstate[0] & (uint)test) == (uint)test)
                {
                    Marshal.FreeHGlobal(ptitlebarinfoex);
                    return result;
                }
            }

            // Elements 0 and 1 do not represent buttons and element 4 (the help button) is skipped,
            // so only the remaining elements starting at element 2 are turned into interactors.
            for (var i = 2; i < tbi.rgrect.Count(); i++)
            {
                if (i == 4)
                {
                    continue;
                }
                // Storing the button's coordinates in our own Rectangle struct.
                var bar = new Rectangle(tbi.rgrect[i].Left, tbi.rgrect[i].Top, tbi.rgrect[i].Width, tbi.rgrect[i].Height);

                // Checks if the button is currently inaccessible (by iterating through all possible sum
                // states that could mean it's inaccessible).
                var isAccessible = false;
                foreach (var state in Enum.GetValues(typeof(RgState)))
                {
                    // Despite its name, isAccessible is set when the element carries any of the
                    // inaccessibility flags, and such an element is skipped.
                    if ((tbi.rgstate[i] & (uint)state) == (uint)state)
                    {
                        isAccessible = true;
                    }
                }

                if (isAccessible) continue;

                // Win32 buttons have no automation element and are bound to the main window
                // handle.
                WindowsCoreInteractor interactor = _agent.CreateInteractor(bar, mainWindowHandle, null, null);
                result.Add(interactor);
            }
            Marshal.FreeHGlobal(ptitlebarinfoex);
            return result;
        }

        /// <summary>
        /// This callback is called by the interaction framework if the
        /// <see cref="WindowsCoreInteractor"/> has activated through an interaction behavior.
        /// If so, a tap is emulated at the center of the relating button.
        /// </summary>
        private void OnActivated(string interactorid)
        {
            // Ids are looked up in the latest stored list. If an invalidation has replaced that
            // list since activation, the lookup fails and nothing is tapped.
            var interactor = _titleBarButtons.FirstOrDefault(x => x.Id == interactorid);
            if (interactor == null)
            {
                return;
            }

            var bounds = interactor.Bounds;

            // The tap goes to the centre of the bounds. For example, X 1000, Width 46, Y 0, Height
            // 30 gives a tap at (1023, 15).
            _inputEmulationProvider.Touch.Tap(new Vector2(bounds.X + (bounds.Width / 2), bounds.Y + (bounds.Height / 2)), 10);
            _statisticsRecorder.Record("windowscore.titlebar.activate");
        }

        /// <summary>
        /// The constant window class name of all Universal Apps. It is used to find the
        /// core window of a Universal App among the children of its main window.
        /// </summary>
        private static readonly string WindowsUiCoreWindowClassName = "Windows.UI.Core.CoreWindow";
    }
}
