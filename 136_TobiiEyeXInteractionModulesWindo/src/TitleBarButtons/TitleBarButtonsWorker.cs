/*
 * Finds the title bar buttons of the foreground window and turns them into activatable interactors
 * for the linked agent. InvalidateInteractors rebuilds the list under a lock, then refuses further
 * rebuilds until a throttled timer clears the busy flag after the configured pause. Universal apps
 * are read through UI Automation and other windows through the WM_GETTITLEBARINFOEX message.
 * Activating a button taps the center of its bounds through touch emulation.
 */
namespace Tobii.EyeX.Interaction.Modules.WindowsCore.TitleBarButtons
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Automation;
    using Tobii.Interaction;
    using Tobii.Tech.NETCommon.Mathematics;
    using Tobii.EyeX.Interaction.Core.Input;
    using Tobii.EyeX.Interaction.Settings.Configuration;
    using Tobii.EyeX.Interaction.TemporaryCommon;
    using Tobii.Tech.NETCommon.Interop;
    using Tobii.Tech.NETCommon.Logging.Statistics;
    using Tobii.Tech.NETCommon.Timing;
    using Tobii.EyeX.Interaction.Core.Win32;

    internal class TitleBarButtonsWorker
    {
        /// <summary>
        /// Message sent to the window to fill a TITLEBARINFOEX structure; the struct below must
        /// match that layout.
        /// </summary>
        private const int WM_GETTITLEBARINFOEX = 831;

        /// <summary>
        /// Class name looked for among the frame window's children. The matching child supplies the
        /// handle that universal app interactors are attached to.
        /// </summary>
        private static readonly string WindowsUiCoreWindowClassName = "Windows.UI.Core.CoreWindow";

        private readonly User32Facade _user32;
        private readonly IInputEmulationProvider _inputEmulationProvider;
        private readonly IUserSettings _userSettings;
        private readonly IWindowLocator _windowLocator;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly IThrottledInvoker _invalidationTimeoutInvoker;
        private readonly IStatisticsRecorder _statisticsRecorder;

        /// <summary>
        /// Set when a rebuild starts and cleared only by the throttled timer callback, so calls in
        /// between return without rebuilding.
        /// </summary>
        private bool _isValidating;
        /// <summary>
        /// Set through AssignAgent and used to create every interactor, so it must be assigned
        /// before a rebuild finds buttons.
        /// </summary>
        private WindowInteractorAgent _agent;
        private object _invalidateInteractorsLockObject = new object();
        /// <summary>
        /// The latest rebuilt list. It is replaced whole, and OnActivated also reads it to resolve
        /// ids.
        /// </summary>
        private List<WindowsCoreInteractor> _titleBarButtons = new List<WindowsCoreInteractor>();

        public TitleBarButtonsWorker(
            User32Facade user32,
            IInputEmulationProvider inputEmulationProvider,
            IUserSettings userSettings,
            IWindowLocator windowLocator,
            IEyeTrackingScreenProvider eyeTrackingScreenProvider,
            IThrottledInvoker invalidationTimeoutInvoker,
            IStatisticsRecorder statisticsRecorder)
        {
            _user32 = user32;
            _inputEmulationProvider = inputEmulationProvider;
            _userSettings = userSettings;
            _windowLocator = windowLocator;
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _invalidationTimeoutInvoker = invalidationTimeoutInvoker;
            _statisticsRecorder = statisticsRecorder;
        }

        public void InvalidateInteractors()
        {
            lock (_invalidateInteractorsLockObject)
            {
                // A call during the pause keeps the previous list in place.
                if (_isValidating) return;
                _isValidating = true;
                _titleBarButtons = DoInvalidateInteractors();

                // The callback clears the flag after PauseBetweenInvalidation. Until then
                // GetInteractors returns the list built here.
                _invalidationTimeoutInvoker.Trigger(
                    () =>
                    {
                        _isValidating = false;
                    },
                    _userSettings.WindowsCore.TitleBar.PauseBetweenInvalidation, TriggerMethod.Throttle);
            }
        }

        public void AssignAgent(WindowInteractorAgent agent)
        {
            _agent = agent;
        }

        internal List<WindowsCoreInteractor> GetInteractors()
        {
            lock (_invalidateInteractorsLockObject)
            {
                // Returns the list instance itself, so the agent holds the same object until the
                // next rebuild replaces it.
                return _titleBarButtons;
            }
        }

        #region TitleBarButtons
        /// <summary>
        /// States that exclude a title bar element; each value is tested as a full mask against a
        /// state word.
        /// </summary>
        private enum RgState : uint
        {
            STATE_SYSTEM_INVISIBLE = 0x00008000,
            STATE_SYSTEM_OFFSCREEN = 0x00010000,
            STATE_SYSTEM_UNAVAILABLE = 0x00000001
        }

        /// <summary>
        /// Marshalled layout: the size field, the title bar rectangle, then six states and six
        /// rectangles stored inline.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct TITLEBARINFOEX
        {
            public int cbSize;
            public Win32Rect rcTitleBar;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public uint[] rgstate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public Win32Rect[] rgrect;
        }

        private List<WindowsCoreInteractor> DoInvalidateInteractors()
        {
            var mainWindowHandle = _user32.GetForegroundWindow();
            var titleBarButtons = new List<WindowsCoreInteractor>();

            if (mainWindowHandle == IntPtr.Zero) return titleBarButtons;

            var windowSizeRect = new Win32Rect();
            _user32.GetWindowRect(mainWindowHandle, ref windowSizeRect);

            // A window that does not overlap the tracked screen's device bounds yields no buttons.
            // The test rectangle is built from the window's top-left and bottom-right corners.
            if(!_eyeTrackingScreenProvider.TrackedScreen().DeviceBounds.IntersectsWith(new Rectangle(new Vector2(windowSizeRect.Left, windowSizeRect.Top), new Vector2(windowSizeRect.Right, windowSizeRect.Bottom))))
            {
                return titleBarButtons;
            }

            // All buttons from one rebuild share this behavior instance; its callback resolves ids
            // against _titleBarButtons.
            var titleBarButtonBehavior = new ActivatableBehavior().WhenActivated(OnActivated);

            // Windows reported as modern UI app containers go through UI Automation; all others go
            // through the title bar info message.
            titleBarButtons = _windowLocator.IsWindowModernUiAppContainer(mainWindowHandle)
                ? GetTitleBarButtonsForUniversalApps(mainWindowHandle)
                : GetTitleBarButtonsForWin32Apps(mainWindowHandle);

            titleBarButtons.ForEach(x => x.AddBehavior(titleBarButtonBehavior));

            return titleBarButtons;
        }

        private List<WindowsCoreInteractor> GetTitleBarButtonsForUniversalApps(IntPtr mainWindowHandle)
        {
            try
            {
                // Bounding rectangles and native handles are added to the cache request, so reads
                // on the results use the cached values.
                var automationElement = AutomationElementWrapper.FromHandleWithoutCache(mainWindowHandle);
                var cacheRequest = new CacheRequest();
                cacheRequest.Add(AutomationElementWrapper.BoundingRectangleProperty);
                cacheRequest.Add(AutomationElementWrapper.NativeWindowHandleProperty);

                //Find the first doc is potential incorrect, however the find metod below can get confused with eachothers,
                //and see buttons for other focused windows which is incorrect.
                var mainDoc = automationElement.FindFirst(TreeScope.Children,
                    new AndCondition(new PropertyCondition(AutomationElementWrapper.ControlTypeProperty, ControlType.Window),
                        new PropertyCondition(AutomationElementWrapper.ClassNameProperty, WindowsUiCoreWindowClassName)), cacheRequest);

                // Without the core window child there is no app handle to attach interactors to,
                // so no buttons are returned.
                if (mainDoc == null) return new List<WindowsCoreInteractor>();

                var realAppWindowHandle = new IntPtr(mainDoc.Cached.NativeWindowHandle);

                // Every direct child button of the frame window becomes an interactor with its
                // cached bounds. It is attached to the core window's handle rather than the
                // frame's.
                return automationElement.FindAllWithCaching(TreeScope.Children, new PropertyCondition(AutomationElementWrapper.ControlTypeProperty, ControlType.Button), cacheRequest)
                    .Cast<AutomationElementWrapper>()
                    .Select(child => _agent.CreateInteractor(child.Cached.BoundingRectangle, realAppWindowHandle, automationElement: child))
                    .ToList();
            }
            catch (NullReferenceException)
            {
                // Each of these automation failures, such as elements that vanish or deny access,
                // yields an empty list instead of an exception.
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

        private List<WindowsCoreInteractor> GetTitleBarButtonsForWin32Apps(IntPtr mainWindowHandle)
        {

            var interactors = new List<WindowsCoreInteractor>();
            // cbSize tells the receiving window the struct size. The same size is allocated in
            // unmanaged memory, and each return path below frees it.
            var titleBarInfoEx = new TITLEBARINFOEX { cbSize = Marshal.SizeOf(typeof(TITLEBARINFOEX)) };
            var titlebarinfoexPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TITLEBARINFOEX)));
            //Setting to false will cause Unity to crash..
            Marshal.StructureToPtr(titleBarInfoEx, titlebarinfoexPtr, true);
            // The window writes its answer into the unmanaged buffer, which is then copied back
            // into the managed struct.
            _user32.SendMessage(mainWindowHandle, WM_GETTITLEBARINFOEX, IntPtr.Zero, titlebarinfoexPtr);

            titleBarInfoEx = (TITLEBARINFOEX)Marshal.PtrToStructure(titlebarinfoexPtr, typeof(TITLEBARINFOEX));

            //If the title bar is not visible, we don't want to find the title bar buttons.
            foreach (RgState value in Enum.GetValues(typeof(RgState)))
            {
                // Index 0 holds the title bar's own state. If any of the three flags is fully set
                // there, no buttons are returned.
                if ((titleBarInfoEx.rgstate[0] & (uint)value) == (uint)value)
                {
                    Marshal.FreeHGlobal(titlebarinfoexPtr);
                    return interactors;
                }
            }

            //Start at 2 because button 0, 1 aren't used for anything (they are always 0 rect)...
            for (var i = 2; i < titleBarInfoEx.rgrect.Count(); i++)
            {
                //The 4th item is the help button and we don't want to draw the bounds for this.
                if (i == 4)
                {
                    continue;
                }

                // The native rectangle's left, top, width and height become the interactor bounds.
                var interactorRectangle = new Rectangle(titleBarInfoEx.rgrect[i].Left, titleBarInfoEx.rgrect[i].Top, titleBarInfoEx.rgrect[i].Width, titleBarInfoEx.rgrect[i].Height);
                // valid becomes true when this button's state has any of the three flags set, and
                // only buttons left false become interactors. With index 4 skipped, indices 2, 3
                // and 5 are the candidates.
                var valid = false;

                foreach (RgState value in Enum.GetValues(typeof(RgState)))
                {
                    if ((titleBarInfoEx.rgstate[i] & (uint)value) == (uint)value)
                    {
                        valid = true;
                    }
                }

                if (!valid)
                {
                    // Win32 buttons are attached to the foreground window handle itself.
                    var interactor = _agent.CreateInteractor(interactorRectangle, mainWindowHandle);
                    interactors.Add(interactor);
                }
            }

            Marshal.FreeHGlobal(titlebarinfoexPtr);
            return interactors;
        }
        #endregion

        #region Callbakc methods
        private void OnActivated(string interactorid)
        {
            // A rebuild between creation and activation can leave the id unknown; the call then
            // does nothing.
            var interactor =
                _titleBarButtons.FirstOrDefault(x => x.Id == interactorid);
            if(interactor == null)
            {
                return;
            }

            var boundingRectangle = interactor.Bounds;

            // Taps the center of the bounds. For example, X 100, Y 0, width 46 and height 30 give
            // (123, 15).
            _inputEmulationProvider.Touch.Tap(new Vector2(boundingRectangle.X + boundingRectangle.Width / 2, boundingRectangle.Y + boundingRectangle.Height / 2), 10);
            // Recorded only after the tap has been sent.
            _statisticsRecorder.Record("windowscore.titlebar.activate");
        }
        #endregion
    }
}
