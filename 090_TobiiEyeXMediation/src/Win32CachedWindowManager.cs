/*
 * Implements IWindowManager on top of a WindowsCacheInterface bridge that answers window and point
 * queries for a screen area. The constructor reads screen bounds, display size and screen margin
 * from the state manager, uses fixed defaults when the first two are unset, adjusts both for the
 * margin and builds the bridge. After that, a throttled Rx subscription pushes later changes of
 * those three values through UpdateBounds. Most public methods forward to the bridge and return
 * empty or default results once it is null after disposal. String virtual window ids are mapped to
 * ulong ids in a high reserved range, guarded by one lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Windows;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.Experience.Logging.Abstractions;

using Tobii.EyeX.Mediation.WindowsCache;

namespace Tobii.EyeX.Mediation
{
    /// <summary>
    /// Owns the bridge and the bounds subscription, both released in DisposeManagedResources, and
    /// the string-to-ulong virtual window map, which lives as long as the object.
    /// </summary>
    public class Win32CachedWindowManager : DisposableBase, IWindowManager
    {
        /// <summary>
        /// Maps each caller-supplied virtual window string to the ulong made by CreateVWShotgunId;
        /// nothing here removes entries, so a string keeps its id for the object's lifetime.
        /// </summary>
        private readonly ConcurrentDictionary<string, ulong> _idVWShotgunIdDict = new ConcurrentDictionary<string, ulong>();
        /// <summary>
        /// Serializes id creation and reverse lookup, so the GetOrAdd factory and the _nextVWId
        /// increment never run concurrently and the value search sees a stable map.
        /// </summary>
        private readonly object _locker = new object();
        private readonly User32Facade _usr32;
        /// <summary>
        /// Null after disposal; every method that uses the bridge checks for null first and falls
        /// back to a no-op or an empty result.
        /// </summary>
        private WindowsCacheInterface _windowsCacheBridge;
        private IDisposable _boundsSubscription;
        /// <summary>
        /// Supplies the low 32 bits of each virtual window id; it wraps to 0 after uint.MaxValue.
        /// </summary>
        private uint _nextVWId;

        /// <summary>
        /// Production path: a real User32 and no window-query callbacks, so the private constructor
        /// picks the bridge constructor that takes only bounds, size and logging.
        /// </summary>
        public Win32CachedWindowManager(IStateManager stateManager)
            : this(stateManager, new User32(), null, null, null, null, null, null, null)
        { }

        private Win32CachedWindowManager(
            IStateManager stateManager,
            User32Facade user32,
            CallbackTypes.GetWindowFromPointCallback getWindowFromPoint,
            CallbackTypes.GetWindowInfoCallback getWindowInfo,
            CallbackTypes.GetWindowClassNameCallback getWindowClassName,
            CallbackTypes.GetWindowRectangleCallback getWindowRectangle,
            CallbackTypes.EnumerateWindowsCallback enumerateWindows,
            CallbackTypes.OnEventProcessedCallback onEventProcessedCallback,
            CallbackTypes.PointCacheUpdatedCallback onPointCacheUpdatedCallback)
        {
            // An unset state compares equal to default(Rectangle) and is replaced with a 1920 by
            // 1080 area at the origin, so the bridge starts with a non-empty area.
            var screenBounds = stateManager.GetStateValueOrDefault<Rectangle>((PropertyPath)"eyeTracking.screenBounds");
            if (screenBounds.Equals(default(Rectangle)))
            {
                screenBounds = new Rectangle(0, 0, 1920, 1080);
            }

            // Same fallback for the physical display size when the state equals default(Size).
            var displaySize = stateManager.GetStateValueOrDefault<Size>((PropertyPath)"eyeTracking.displaySize");
            if (displaySize.Equals(default(Size)))
            {
                displaySize = new Size(518, 324.001487650906);
            }

            // Validated before use by CheckAndAdjustMarginMillimeters, which turns negative, NaN
            // or infinite values into 0.
            var screenMarginMillimeters = stateManager.GetStateValueOrDefault<double>((PropertyPath)"global.worldModel.screenMarginMillimeters");

            // ApplyMargin works on fresh copies, so screenBounds and displaySize keep their
            // unadjusted values for the StartWith seeds below; later changes get the same
            // adjustment in UpdateBounds.
            var bounds = new Rectangle(screenBounds.X, screenBounds.Y, screenBounds.Width, screenBounds.Height);
            var size = new Size(displaySize.Width, displaySize.Height);
            MarginUtils.ApplyMargin(ref bounds, ref size, CheckAndAdjustMarginMillimeters(screenMarginMillimeters));

            // Need the check here to use a separate constructor.
            if (getWindowFromPoint == null || getWindowInfo == null || getWindowClassName == null)
            {
                // Taken by the public constructor: the bridge gets only the logging callback, with
                // no window-query or cache-updated callbacks.
                _windowsCacheBridge = new WindowsCacheInterface(
                    bounds,
                    size,
                    LoggingCallback,
                    null);
            }
            else
            {
                // Test path from CreateForSystemTests: every supplied delegate is handed to the
                // bridge, while the active-state callback stays null.
                _windowsCacheBridge = new WindowsCacheInterface(
                    bounds,
                    size,
                    LoggingCallback,
                    getWindowFromPoint,
                    getWindowInfo,
                    getWindowClassName,
                    getWindowRectangle,
                    enumerateWindows,
                    onEventProcessedCallback,
                    onPointCacheUpdatedCallback,
                    null);
            }


            // StartWith makes each source emit its initial value at once, so CombineLatest yields
            // a first triple without waiting for all three states to change.
            var monitorSizeSource = stateManager.CreateSimpleStateChangedObservable<Size>((PropertyPath)"eyeTracking.displaySize").StartWith(displaySize);
            var screenBoundsSource = stateManager.CreateSimpleStateChangedObservable<Rectangle>((PropertyPath)"eyeTracking.screenBounds").StartWith(screenBounds);
            var marginSource = stateManager.CreateSimpleStateChangedObservable<double>((PropertyPath)"global.worldModel.screenMarginMillimeters").StartWith(screenMarginMillimeters);

            // The first combined value only repeats what the constructor already applied. Skip(1)
            // drops it, so only real changes reach UpdateBounds, each shrunk by the margin again.
            // The subscription is disposed together with this object.
            _boundsSubscription = screenBoundsSource
                .CombineLatest(
                    monitorSizeSource,
                    marginSource,
                    (rectangle, monitorSize, margin) => new { Rectangle = rectangle, Size = monitorSize, Margin = margin }
            )
                .Skip(1)
                .Throttle(TimeSpan.FromMilliseconds(50))  // We throttle the traffic in case many values changes rapidly.
                .Do(screen =>
                {
                    // Receives raw state values; UpdateBounds validates and applies the margin
                    // again before handing them to the bridge.
                    UpdateBounds(screen.Rectangle, screen.Size, screen.Margin);
                }).Subscribe();


            // Only GetProcessIdFromWindow uses this facade.
            _usr32 = user32;

        }


        /// <summary>
        ///     This CTOR exists for tests of the system library, where we need to verify certain scenarios
        /// </summary>
        public static Win32CachedWindowManager CreateForSystemTests(
            IStateManager stateManager,
            User32Facade user32,
            CallbackTypes.GetWindowFromPointCallback getWindowFromPoint,
            CallbackTypes.GetWindowInfoCallback getWindowInfo,
            CallbackTypes.GetWindowClassNameCallback getWindowClassName,
            CallbackTypes.GetWindowRectangleCallback getWindowRectangle,
            CallbackTypes.EnumerateWindowsCallback enumerateWindows,
            CallbackTypes.OnEventProcessedCallback onEventProcessedCallback,
            CallbackTypes.PointCacheUpdatedCallback pointCacheUpdatedCallback)
        {
            // The first four window callbacks are required and null throws, while the enumeration,
            // event-processed and cache-updated callbacks may stay null.
            if (getWindowFromPoint == null)
            {
                throw new ArgumentNullException(
                    "getWindowFromPoint", "Argument is missing. You must provide it to create a shotgun suitable for tests.");
            }

            if (getWindowInfo == null)
            {
                throw new ArgumentNullException(
                    "getWindowInfo", "Argument is missing. You must provide it to create a shotgun suitable for tests.");
            }

            if (getWindowClassName == null)
            {
                throw new ArgumentNullException(
                    "getWindowClassName", "Argument is missing. You must provide it to create a shotgun suitable for tests.");
            }

            if (getWindowRectangle == null)
            {
                throw new ArgumentNullException(
                    "getWindowRectangle", "Argument is missing. You must provide it to create a shotgun suitable for tests.");
            }

            // Since the three callbacks the private constructor tests are non-null, it always
            // takes its full-callback branch.
            return new Win32CachedWindowManager(
                stateManager, user32, getWindowFromPoint, getWindowInfo, getWindowClassName, getWindowRectangle, enumerateWindows,
                onEventProcessedCallback, pointCacheUpdatedCallback);
        }

        /// <summary>
        /// Unsubscribing first stops throttled state changes from being forwarded; the bridge is
        /// then disposed and nulled, so later calls fall back to no-ops or empty results.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            this.LogDebug("Disposing windows cache");

            if (_boundsSubscription != null)
            {
                _boundsSubscription.Dispose();
                _boundsSubscription = null;
            }

            if (_windowsCacheBridge != null)
            {
                _windowsCacheBridge.Dispose();
                _windowsCacheBridge = null;
            }

            base.DisposeManagedResources();
        }

        public void StartWindowsCache()
        {
            if (_windowsCacheBridge != null)
            {
                _windowsCacheBridge.Start();
            }
        }

        public void StopWindowsCache()
        {
            if (_windowsCacheBridge != null)
            {
                _windowsCacheBridge.Stop();
            }
        }

        public void PushWindowEvent(uint eventCode, ulong hwnd)
        {
            if (_windowsCacheBridge != null)
            {
                // The handle bits are reinterpreted as a signed value, so values above
                // long.MaxValue keep their bit pattern.
                _windowsCacheBridge.PushWindowsEvent(eventCode, new IntPtr(unchecked((long)hwnd)));
            }
        }

        public uint GetProcessIdFromWindow(IntPtr hwnd)
        {
            uint processId;
            // The process id comes back through the out parameter; the call's own return value is
            // not used.
            this._usr32.GetWindowThreadProcessId(hwnd, out processId);
            return processId;
        }

        /// <summary>
        /// Returns null both after disposal and when the bridge has no entry for hwnd, so callers
        /// cannot tell the two apart.
        /// </summary>
        public WindowInfoMgd2 GetCachedWindowInfo(ulong hwnd)
        {
            if (_windowsCacheBridge != null)
            {
                return _windowsCacheBridge.GetWindowInfo(hwnd);
            }
            return null;
        }

        public IEnumerable<WindowInfoMgd2> GetWindowInfosWithinRectangle(Rectangle bounds, out IntPtr focusedWindowId)
        {
            // Assigned before the null check so that after disposal the caller sees IntPtr.Zero
            // alongside an empty list.
            focusedWindowId = IntPtr.Zero;
            if (_windowsCacheBridge != null)
            {
                return _windowsCacheBridge.GetWindowInfoWithinRect(bounds, out focusedWindowId);
            }
            return new List<WindowInfoMgd2>();
        }

        /// <summary>
        /// After disposal this gives an empty list, the same shape as a query that found nothing.
        /// </summary>
        public IEnumerable<ulong> GetHwndsWithinRectangle(Rectangle bounds)
        {
            if (_windowsCacheBridge != null)
            {
                return _windowsCacheBridge.GetWindowsWithinRect(bounds);
            }
            return new List<ulong>();
        }

        public void MetroWindowDisappeared(MetroWindowDisappearedCallback cb)
        {
            // it doesn't do anything at all.
            // and probably it can't either, as we have no mapping between the hwnd in the cache proccess and the hwnds known by the LaunchPad.
        }

        /// <summary>
        /// Registers cb only if the bridge exists at call time; after disposal cb is dropped
        /// without notice.
        /// </summary>
        public void WindowRemoved(WindowRemovedCallback cb)
        {
            if (_windowsCacheBridge != null)
            {
                CallbackTypes.WindowRemovedCallback cbWrapper = (IntPtr hwnd) =>
                {
                    // The handle is read as a 32-bit int, reinterpreted as uint and written in
                    // decimal, e.g. 0x1A2B gives "6699" and -1 gives "4294967295".
                    string windId = ((uint)hwnd.ToInt32()).ToString();
                    cb(windId);
                };
                _windowsCacheBridge.SetWindowRemovedCallback(cbWrapper);
            }
        }

        /// <summary>
        /// The bridge's bool result is not passed on to the caller.
        /// </summary>
        public void AddOrUpdateVirtualWindow(Rectangle bounds, int z, ulong virtualWindowId, IntPtr zLinkWindowId)
        {
            if (_windowsCacheBridge != null)
            {
                _windowsCacheBridge.AddOrUpdateVirtualWindow(bounds, z, virtualWindowId, zLinkWindowId);
            }
        }

        public void RemoveVirtualWindow(ulong virtualWindowId)
        {
            if (_windowsCacheBridge != null)
            {
                _windowsCacheBridge.RemoveVirtualWindow(virtualWindowId);
            }
        }

        /// <summary>
        /// The same string always yields the same id; under the lock the factory runs at most once
        /// per new key, so each new string consumes exactly one counter value.
        /// </summary>
        public ulong VirtualWindowIdToShotgunId(string windowId)
        {
            lock (_locker)
            {
                return _idVWShotgunIdDict.GetOrAdd(windowId, CreateVWShotgunId);
            }
        }

        public bool TryGetVirtualWindowIdByShotgunId(ulong internalId, out string virtualWindowId)
        {
            lock (_locker)
            {
                // Scans all pairs; when nothing matches, FirstOrDefault gives a default pair whose
                // Key is null, which becomes a false result.
                virtualWindowId = _idVWShotgunIdDict.FirstOrDefault((idPair) => idPair.Value == internalId).Key;
                return virtualWindowId != null;
            }
        }

        /// <summary>
        /// Width and height start at 0, so a disposed manager reports an empty 0 by 0 image; a null
        /// array from the bridge also becomes empty, though width and height then keep whatever the
        /// bridge wrote.
        /// </summary>
        public ulong[] GetPointCacheImage(out int width, out int height)
        {
            width = 0;
            height = 0;
            if (_windowsCacheBridge != null)
            {
                var data = _windowsCacheBridge.GetPointCacheData(out width, out height);
                return data ?? new ulong[0];
            }
            return new ulong[0];
        }

        /// <summary>
        /// False once disposed; otherwise the bridge's own flag.
        /// </summary>
        public bool Invalidated()
        {
            return _windowsCacheBridge != null && _windowsCacheBridge.Invalidated();
        }


        /// <summary>
        ///     A virtual window id is a string, as provided by users from outside.<br/>
        ///     To resolve it internally we need an uint64 (unsigned long long) key.<br/>
        ///     So this function provides a mapping string-to-uint64.
        /// </summary>
        private ulong CreateVWShotgunId(string id)
        {
            // We must make sure the shotgun id is so high that it cannot conflict with hwnds from windows,
            // As they are just big, uncontrolled uint64s...
            // using 0x FFFF FFFF 0000 0000 and up.

            // This should just be an overflowing increment.
            ulong nextId;
            // unchecked lets the uint counter wrap from uint.MaxValue to 0 instead of throwing
            // when overflow checking is enabled.
            unchecked
            {
                nextId = _nextVWId++;
            }

            // The first call returns 0xFFFFFFFF00000000, the second 0xFFFFFFFF00000001, and so on.
            return 0xFFFFFFFF00000000 | nextId;
        }

        /// <summary>
        /// Maps the bridge's numeric log level: 1 to warning, 2 to error, and 0 or any other value
        /// to info.
        /// </summary>
        private void LoggingCallback(uint logType, string message)
        {
            switch (logType)
            {
                case 1:
                    this.LogWarning(message);
                    break;
                case 2:
                    this.LogError(message);
                    break;
                default:
                    this.LogInfo(message);
                    break;
            }
        }

        /// <summary>
        /// Called from the throttled subscription with raw state values; the margin is validated
        /// and applied here through the same calls as in the constructor.
        /// </summary>
        private void UpdateBounds(Rectangle screenBounds, Size monitorSize, double marginMillimeters)
        {
            MarginUtils.ApplyMargin(ref screenBounds, ref monitorSize, CheckAndAdjustMarginMillimeters(marginMillimeters));

            if (_windowsCacheBridge != null)
            {
                _windowsCacheBridge.UpdateBounds(screenBounds, monitorSize);
            }
        }

        private double CheckAndAdjustMarginMillimeters(double marginMillimeters)
        {
            // NaN already fails the >= 0 test, and positive infinity passes it but is caught by
            // IsInfinity; e.g. -2 gives 0 with an error logged, while 3.5 passes unchanged.
            if (!(marginMillimeters >= 0) || double.IsNaN(marginMillimeters) || double.IsInfinity(marginMillimeters))
            {
                this.LogError(
                    "Invalid setting for screen margin millimeters: " + marginMillimeters + ". Must be zero or positive [Millimeters].");
                return 0d;
            }

            return marginMillimeters;
        }
    }
}
