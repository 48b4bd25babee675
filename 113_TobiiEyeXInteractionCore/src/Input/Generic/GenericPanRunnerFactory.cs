using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.Input.Runners;
using Tobii.EyeX.Interaction.Core.Processes;
using Tobii.EyeX.Interaction.Core.TouchEmulation;
using Tobii.EyeX.Interaction.Core.Win32;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Input.Generic
{
    /// <summary>
    /// Picks a pan runner for the window under the gaze. It tries the configured mappings first,
    /// then a WinForms/WPF fallback, then a plain mouse-wheel runner.
    /// </summary>
    public class GenericPanRunnerFactory : IGenericPanRunnerFactory
    {
        private const string ConfigurationFolderName = "InputConfigurations";
        private const string ConfigurationFileName = "Tobii.EyeX.Interaction.Core.InputConfigurations.ScrollingMapping.xml";
        // Forbidden from being scrolled
        private readonly List<string> _forbiddenClassNames = new List<string> { "WorkerW", "Progman" };
        // Forbidden process names that for some reason register as valid pan targets
        private readonly List<string> _forbiddenProcessNames = new List<string> { "Tobii.EyeX.Killer" };

        private readonly IProcessNameProvider _processNameProvider;
        private readonly IWindowLocator _windowLocator;
        private readonly IInputEmulationProvider _provider;
        private readonly User32Facade _user32;
        private readonly ICursorConcealManager _cursorConcealManager;
        private readonly ICursorPositionManager _cursorPositionManager;
        private readonly INativeWindowUtils _nativeWindowUtils;
        private readonly List<ApplicationScrollConfiguration> _mappings;

        public GenericPanRunnerFactory(IProcessNameProvider processNameProvider, IWindowLocator windowLocator,
            IInputEmulationProvider provider, User32Facade user32, ICursorConcealManager cursorConcealManager,
            ICursorPositionManager cursorPositionManager, INativeWindowUtils nativeWindowUtils)
        {
            _processNameProvider = processNameProvider;
            _windowLocator = windowLocator;
            _provider = provider;
            _user32 = user32;
            _cursorConcealManager = cursorConcealManager;
            _cursorPositionManager = cursorPositionManager;
            _nativeWindowUtils = nativeWindowUtils;
            // The mappings are read once. If loading fails, the list is empty and every window
            // gets the fallbacks.
            _mappings = ReadConfiguration(ConfigurationFolderPath);
        }

        public GenericPanRunner Create(Vector2 gazePoint, Rectangle bounds, IntPtr hwnd, bool gazeBasedScroll = true, bool controlKeyModifier = false)
        {
            var className = _nativeWindowUtils.GetWindowClassName(hwnd);
            if (_forbiddenClassNames.Contains(className))
            {
                //Occasionally, there is some windows module in
                //the middle of the entire application. EyeX views
                //this class as one big window, but actually it consists
                //of several smaller parts. WorkerW is one of those.
                //The problem is the visibility of these invisible windows, because
                //there is no separate pan profile for them.
                return null;
            }
			int processId;
            // The process comes from the gaze point and not from hwnd, so the name matched below
            // belongs to whatever window lies under the gaze.
            _windowLocator.GetProcessWindowFromPoint(new Vector2(gazePoint.X, gazePoint.Y), out processId);
            var processName = _processNameProvider.RefreshAndGetProcessNameById(processId);
            if (string.IsNullOrEmpty(processName) || _forbiddenProcessNames.Contains(processName))
            {
                return null;
            }

            // The exact process and class match wins over a match on process name alone.
            var item = _mappings.FirstOrDefault(x => x.ApplicationName == processName && x.WindowClassName == className)
                       // If we didn't get anything with both name and class, try with just process name
                       ?? _mappings.FirstOrDefault(x => x.ApplicationName == processName);

            //Some applications, e.g. chrome, seem to behave in line so	that they seem like whole while they in fact
            //consists of hierarchy of windows, so we have to look for a parent window for better mapping. BUG 31499
            if (item == null)
            {
                var handelOfParent = _user32.GetParent(hwnd);
                var parentClassName = _nativeWindowUtils.GetWindowClassName(handelOfParent);
                // Only entries with no ApplicationName are matched here, so a parent class entry
                // applies whatever process owns it.
                item = _mappings.FirstOrDefault(x => x.WindowClassName == parentClassName && string.IsNullOrEmpty(x.ApplicationName));
            }

            if (item == null)
            {
                // Fallback for forms which respond badly to WM_SETCURSOR or WM_MOUSEWWHEEL messages
                if (className.StartsWith("WindowsForms10.") || className.StartsWith("HwndWrapper["))
                {
                    item = new ApplicationScrollConfiguration();
                    item.PanMethods.Add(new MousePanMethod
                    {
                        MouseCursorMoveRegion = MouseCursorMoveRegion.GazePoint,
                        MouseScrollAction = MouseScrollAction.PostMessage,
                        PanningProfile = PanningProfile.StaticFast,
                        MoveMouse = true
                    });
                }
            }

            if (item == null)
            {
                // The last fallback: wheel messages are posted and the cursor is not moved, since
                // the region point is zero.
                return new GenericPanRunner(
                    new MouseWheelPanRunner(_provider.Mouse,
                        gazePoint,
                        MouseScrollAction.PostMessage,
                        Vector2.Zero,
                        _cursorConcealManager,
                        _cursorPositionManager,
                        20,
                        controlKeyModifier: controlKeyModifier));
            }

            var configurations = item.PanMethods;

            // Order of precedence: a MovingAggressive method, then Incremental, then the pair of
            // static profiles.
            var moving = configurations.FirstOrDefault(pm => pm.PanningProfile == PanningProfile.MovingAggressive);
            if (moving != null)
            {
                return new GenericPanRunner(CreateRunnerFromPanMethod(moving, gazePoint, bounds, gazeBasedScroll, controlKeyModifier));
            }

            var incremental = configurations.FirstOrDefault(pm => pm.PanningProfile == PanningProfile.Incremental);
            if (incremental != null)
            {
                return new GenericPanRunner(CreateRunnerFromPanMethod(incremental, gazePoint, bounds, gazeBasedScroll, controlKeyModifier));
            }

            var staticFast = configurations.FirstOrDefault(pm => pm.PanningProfile == PanningProfile.StaticFast);
            var staticNormal = configurations.FirstOrDefault(pm => pm.PanningProfile == PanningProfile.StaticNormal);

            // Either runner may be null when the configuration has no method with that profile.
            return new GenericPanRunner(
                CreateRunnerFromPanMethod(staticFast, gazePoint, bounds, gazeBasedScroll, controlKeyModifier),
                CreateRunnerFromPanMethod(staticNormal, gazePoint, bounds, gazeBasedScroll, controlKeyModifier)
                );
        }

        public IPanRunner CreateRunnerFromPanMethod(PanMethod panMethod, Vector2 gazePoint, Rectangle bounds, bool gazeBasedScroll, bool controlKeyModifier)
        {
            if (panMethod == null)
            {
                return null;
            }

            var touchConfig = panMethod as TouchConfiguration;
            if (touchConfig != null)
            {
                // Touch pans start at the window centre. This writes into the shared configuration
                // object, so later calls see the new start point as well.
                touchConfig.StartPoint = bounds.Center;
                return new TouchInjectionPanRunner(touchConfig, _provider.TouchInjectionRunner, _user32, 80);
            }

            var mouseConfig = panMethod as MousePanMethod;
            if (mouseConfig != null)
            {
                var point = new Vector2();

                // Any other region leaves the point at zero.
                if (mouseConfig.MouseCursorMoveRegion == MouseCursorMoveRegion.GazePoint)
                {
                    point = gazePoint;
                }

                if (mouseConfig.MouseCursorMoveRegion == MouseCursorMoveRegion.RightEdge)
                {
                    point = new Vector2(bounds.X + bounds.Width - 10, bounds.Y + (bounds.Height / 2));
                }

                if (mouseConfig.MouseCursorMoveRegion == MouseCursorMoveRegion.Center)
                {
                    point = bounds.Center;
                }

                return new MouseWheelPanRunner(_provider.Mouse,
                    new Vector2(gazePoint.X, gazePoint.Y),
                    mouseConfig.MouseScrollAction,
                    point,
                    _cursorConcealManager,
                    _cursorPositionManager,
                    speed: 20,
                    moveToCenter: gazeBasedScroll && mouseConfig.MoveMouse,
                    moveCursorBack: gazeBasedScroll && mouseConfig.MoveMouse,
                    controlKeyModifier: controlKeyModifier
                    );
            }

            return null;
        }

        public static string DefaultConfigurationFileName => ConfigurationFileName;

        public static string ConfigurationFolderPath => Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ConfigurationFolderName);

        private static readonly ParserContext ParserContext = new ParserContext();

        private List<ApplicationScrollConfiguration> ReadConfiguration(string directoryName)
        {
            try
            {
                var result = new List<ApplicationScrollConfiguration>();

                if (string.IsNullOrEmpty(directoryName))
                    return result;

                // Reads the embedded resource and not a file in directoryName; the folder path is
                // checked only for being empty.
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ConfigurationFileName))
                {
                    var loadedModel = XamlReader.Load(stream, ParserContext);

                    var singleAppScrollConfiguration = loadedModel as ApplicationScrollConfiguration;
                    if (singleAppScrollConfiguration != null)
                    {
                        result.Add(singleAppScrollConfiguration);
                    }
                    else
                    {
                        var appScrollConfigurations = loadedModel as ApplicationScrollingConfigurationCollection;
                        if (appScrollConfigurations != null)
                            result.AddRange(appScrollConfigurations);
                    }
                }

                return result;
            }
            catch (Exception)
            {
                // A missing or malformed resource leaves the mappings empty instead of failing
                // construction.
                return new List<ApplicationScrollConfiguration>();
            }
        }
    }
}
