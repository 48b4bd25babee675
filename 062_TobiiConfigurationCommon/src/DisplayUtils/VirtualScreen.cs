using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using Tobii.Configuration.Common.Extensions;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Mathematics;
using Size = Tobii.Tech.NETCommon.Mathematics.Size;

namespace Tobii.Configuration.Common.DisplayUtils
{
    /// <summary>
    /// Keeps the list of display devices, each with its monitors, and rebuilds it on a background
    /// task whenever Windows reports changed display settings.
    /// </summary>
    public sealed class VirtualScreen : DisposableBase, IVirtualScreen
    {
        private readonly IDisplayUtilsNativeMethods _displayUtils;
        private readonly List<IDisplayDevice> _allSystemDisplayDevices;
        /// <summary>
        /// Guards _allSystemDisplayDevices, which Refresh rewrites from a thread-pool task while
        /// the UI thread reads it.
        /// </summary>
        private readonly object _lockObject = new object();
        private volatile bool _initiated;

        public VirtualScreen(IDisplayUtilsNativeMethods displayUtils)
        {
            _allSystemDisplayDevices = new List<IDisplayDevice>();
            _displayUtils = displayUtils;
            // Subscribes at construction, so a settings change can rebuild the list before Init
            // has run.
            SystemEvents.DisplaySettingsChanged += SystemEventsOnDisplaySettingsChanged;
        }

        public void Init()
        {
            // Only the first call enumerates the displays; later refreshes come from the
            // settings-changed handler.
            if (!_initiated)
            {
                Refresh();
                _initiated = true;
            }
        }

        public event EventHandler DisplaySettingsChanged;

        /// <summary>
        /// Return the current list of all screens that are connected to the system, absolutely all system screens!
        /// </summary>
        public IEnumerable<IDisplayDevice> AllSystemDisplayDevices
        {
            get
            {
                // Callers get a snapshot copied under the lock, so a later Refresh cannot change
                // what they enumerate.
                lock (_lockObject)
                {
                    return _allSystemDisplayDevices.ToList();
                }
            }
        }

        /// <summary>
        /// Returns the number of screens that are physically connected
        /// </summary>
        public int DisplayDevicesCount
        {
            get
            {
                lock (_lockObject)
                {
                    int connectedScreenCount = _allSystemDisplayDevices.Count;
                    return connectedScreenCount;
                }
            }
        }

        /// <summary>
        /// Width over height of the union of all display bounds, for example 3840 x 1080 across two
        /// side-by-side 1920 x 1080 displays gives about 3.56.
        /// </summary>
        public double AspectRatio
        {
            get
            {
                Rectangle rawBounds = GetRawBounds();
                // With no displays the union is empty, so the property falls back to 1.0 instead
                // of dividing by zero.
                if (rawBounds.Height > 0.0)
                {
                    return rawBounds.Width / rawBounds.Height;
                }

                return 1.0;
            }
        }

        /// <summary>
        /// Get the primary display device as defined in Control panel/Screen settings
        /// </summary>
        public IDisplayDevice PrimaryDisplayDevice
        {
            get
            {
                lock (_lockObject)
                {
                    // The primary display is the one whose top-left corner sits at (0, 0).
                    // SingleOrDefault throws if more than one device matches.
                    return _allSystemDisplayDevices?.SingleOrDefault(
                        x => x.Bounds.Left.IsCloseToZero() && x.Bounds.Top.IsCloseToZero());
                }
            }
        }

        /// <summary>
        /// Return screen bounds of a screen given by the monitor instance Id
        /// If there is no such screen, return an empty rectangle (0, 0, 0, 0)
        /// </summary>
        /// <param name="monitorInstanceId">the monitor instance Id of the monitor you are interested in</param>
        /// <returns>Virtual rectangle for the screen</returns>
        public Rectangle GetScreenBounds(string monitorInstanceId)
        {
            IScreen screen = FindScreen(monitorInstanceId);
            if (screen == null)
            {
                return new Rectangle(0, 0, 0, 0);
            }

            return screen.Bounds;
        }

        /// <summary>
        /// Find the first screen where the provided monitor instance id belongs.
        /// </summary>
        /// <param name="monitorInstanceId">The monitor instance id for the screen you want to check if there exists.</param>
        /// <returns></returns>
        public IScreen FindScreen(string monitorInstanceId)
        {
            if (monitorInstanceId == null)
            {
                return null;
            }

            lock (_lockObject)
            {
                foreach (IDisplayDevice displayDevice in this._allSystemDisplayDevices)
                {
                    foreach (IScreen screen in displayDevice.DisplayMonitors)
                    {
                        // Ordinal comparison, so instance ids must match exactly, including case.
                        if (string.Equals(screen.MonitorInstanceId, monitorInstanceId, StringComparison.Ordinal))
                        {
                            return screen;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Find the first display device where the provided monitor instance id belongs.
        /// </summary>
        /// <param name="monitorInstanceId">The monitor instance id for the screen you want to check if there exists.</param>
        /// <returns></returns>
        public IDisplayDevice FindDisplayDevice(string monitorInstanceId)
        {
            lock (_lockObject)
            {
                // Unlike FindScreen, there is no null check here; the id is compared with Equals
                // on each monitor's own id.
                return _allSystemDisplayDevices.FirstOrDefault(x => x.DisplayMonitors.Any(y => y.MonitorInstanceId.Equals(monitorInstanceId)));
            }
        }

        /// <summary>
        /// Returns the closest display device to the right of the display device holding the given monitor instance ID, or null if there is none.
        /// </summary>
        /// <param name="monitorInstanceId">The monitor instance ID.</param>
        /// <returns>The next screen.</returns>
        public IDisplayDevice GetNextDisplayDevice(string monitorInstanceId)
        {
            if (monitorInstanceId == null)
            {
                return null;
            }
            
            IDisplayDevice displayDevice = this.FindDisplayDevice(monitorInstanceId);
            if (displayDevice == null)
            {
                return null;
            }

            lock (_lockObject)
            {
                // With a single device there can be no neighbour, so there is nothing to search.
                if (this._allSystemDisplayDevices.Count() <= 1)
                {
                    return null;
                }

                // Of the devices whose left edge is further right, the smallest left edge is the
                // nearest one. Vertical position is ignored.
                return this._allSystemDisplayDevices.Where(d => d.Bounds.Left > displayDevice.Bounds.Left)
                    .OrderBy(d => d.Bounds.Left)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the closest display device to the left of the display device holding the given monitor instance ID, or null if there is none.
        /// </summary>
        /// <param name="monitorInstanceId">The monitor instance ID.</param>
        /// <returns>The previous screen.</returns>
        public IDisplayDevice GetPreviousDisplayDevice(string monitorInstanceId)
        {
            if (monitorInstanceId == null)
            {
                return null;
            }

            IDisplayDevice displayDevice = this.FindDisplayDevice(monitorInstanceId);
            if (displayDevice == null)
            {
                return null;
            }

            lock (_lockObject)
            {
                if (this._allSystemDisplayDevices.Count() <= 1)
                {
                    return null;
                }

                // Sorted ascending, so the last device left of this one is the nearest on that
                // side.
                return this._allSystemDisplayDevices.Where(d => d.Bounds.Left < displayDevice.Bounds.Left)
                    .OrderBy(d => d.Bounds.Left)
                    .LastOrDefault();
            }
        }


        /// <summary>
        /// Checks if the aspect ratio of given monitor instance ID is not known, unknown monitors are handled as having
        /// the recommended aspect ratio (until proven otherwise/user informs of other AR).
        /// If the screen does have a recommended aspect ratio, return true.
        /// </summary>
        /// <param name="monitorInstanceId">The monitor instance ID of the monitor any Id</param>
        /// <returns>True if the screen is unknown or does have a recommended aspect ratio</returns>
        public bool MonitorHasRecommendedAspectRatio(string monitorInstanceId)
        {
            // A monitor that cannot be found counts as having the recommended ratio.
            IScreen screen = this.FindScreen(monitorInstanceId);
            if (screen == null)
            {
                return true;
            }

            DisplayUtils.AspectRatio currentScreenCurrentAspectRatio = new DisplayUtils.AspectRatio(screen.Bounds);
            DisplayUtils.AspectRatio currentScreenNativeAspectRatio = screen.NativeAspectRatio;

            // Compares the current bounds with the native resolution ratio, ignoring orientation,
            // so a rotated screen at native resolution still counts as recommended.
            return currentScreenCurrentAspectRatio.IsSameIgnoreOrientation(currentScreenNativeAspectRatio, 0.001);
        }

        protected override void Dispose(bool disposeManaged)
        {
            SystemEvents.DisplaySettingsChanged -= SystemEventsOnDisplaySettingsChanged;
        }

        private void InitializeScreens(IEnumerable<IDisplayDevice> displayDeviceList)
        {
            lock (_lockObject)
            {
                // Clear and refill under one lock, so readers never see a half-built list.
                _allSystemDisplayDevices.Clear();

                foreach (IDisplayDevice displayDevice in displayDeviceList)
                {
                    _allSystemDisplayDevices.Add(displayDevice);
                }
            }
        }

        /// <summary>
        /// Lazy iterator that walks display devices by index until the native layer returns null.
        /// Each device collects the monitors it reports, also until a null name.
        /// </summary>
        private IEnumerable<DisplayDevice> EnumerateTetConfigScreens()
        {
            int displayDeviceIndex = 0;
            int globalScopedMonitorIndex = 0;
            // Indices are consecutive, so the first missing device ends the whole enumeration.
            while (true)
            {
                string devId = _displayUtils.GetDisplayDeviceName(displayDeviceIndex);
                if (devId == null)
                {
                    yield break;
                }

                DisplayDevice displayDevice = new DisplayDevice(devId);
                int monitorIndexInDevice = 0;
                while (true)
                {
                    string monitorDeviceName = _displayUtils.GetMonitorDeviceName(devId, monitorIndexInDevice);
                    if (monitorDeviceName == null)
                    {
                        break; // silently break this inner loop, we've reached the end of monitor device in current display device
                    }

                    // A monitor that fails lookup is skipped, but the device keeps going.
                    try
                    {
                        string monitorInstanceId = _displayUtils.GetMonitorByDeviceName(monitorDeviceName);
                        Rectangle bounds = _displayUtils.GetDisplayDeviceBounds(monitorInstanceId);

                        Size nativeResoltion;
                        try
                        {
                            // If the native resolution is unavailable, the current bounds stand in
                            // for it, so the native ratio then equals the current one.
                            nativeResoltion = _displayUtils.GetNativeResolution(monitorInstanceId);
                        }
                        catch (ConfigurationException)
                        {
                            string warnMessage = string.Format(CultureInfo.CurrentCulture,
                                "VirtualScreen: GetNativeResolution of monitorInstanceId with device name {0} failed! We estimate to scrren bounds with width = {1} and height = {2}",
                                monitorDeviceName, bounds.Width, bounds.Height);
                            this.LogWarning(warnMessage);
                            nativeResoltion = new Size(bounds.Width, bounds.Height);
                        }

                        DisplayUtils.AspectRatio nativeAspectRatio = new DisplayUtils.AspectRatio(nativeResoltion);
                        displayDevice.AddMonitor(new TetScreen(monitorDeviceName, monitorInstanceId, nativeAspectRatio, bounds, globalScopedMonitorIndex));
                        ++monitorIndexInDevice;
                        // globalScopedMonitorIndex counts across all devices, giving every monitor
                        // a unique index.
                        ++globalScopedMonitorIndex;
                    }
                    catch (ConfigurationException ce)
                    {
                        this.LogWarning("VirtualScreen: Failed to get monitor instance id or bounds for monitorDeviceName " + monitorDeviceName, ce);
                        // Continue searching for other monitors
                        ++monitorIndexInDevice;
                        // Both indices advance even for skipped monitors. Otherwise the same
                        // monitor would be asked for again forever, and global indices stay tied
                        // to enumeration position.
                        ++globalScopedMonitorIndex;
                    }
                }

                // silently return the displayDevice we've built in this iteration to the caller.
                yield return displayDevice;

                ++displayDeviceIndex;
            }
        }

        private Rectangle GetRawBounds()
        {
            lock (_lockObject)
            {
                if (this._allSystemDisplayDevices.Count == 0)
                {
                    return new Rectangle(Rect.Empty);
                }

                // Rect.Union grows this rect to cover every display's bounds.
                Rect union = new Rect();
                foreach (IDisplayDevice display in _allSystemDisplayDevices)
                {
                    union.Union(display.Bounds.ToRect());
                }

                return new Rectangle(union);
            }
        }

        private void Refresh()
        {
            // Enumeration is lazy; the native calls run here while InitializeScreens holds the
            // lock.
            this.InitializeScreens(this.EnumerateTetConfigScreens());
        }
        
        private void SystemEventsOnDisplaySettingsChanged(object sender, EventArgs eventArgs)
        {
            // notify DisplaySettingsChanged, this might take a second depending how fast your system is
            Task.Run(() =>
            {
                this.Refresh();

                this.DisplaySettingsChanged?.Invoke(this, eventArgs);
            });
        }
    }
}
