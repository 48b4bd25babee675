/*
 * Groups window handles found inside a rectangle by the process that owns them.
 * FindProcessesInternal asks the window manager for handles in the bounds, stores those bounds in
 * _cachedBounds and builds a map from process id string to distinct handles, with all virtual
 * window handles sharing one key. CachedWindows queries window infos again for the bounds of the
 * most recent search.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Common.Utils;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Common.Windows;

namespace Tobii.EyeX.Mediation
{
    public class Win32ProcessLocator : IProcessLocator, ICachedWindowsLocator
    {
        private readonly User32Facade _user32 = new User32();
        private readonly LazyCache<IDictionary<string, List<ulong>>, Rectangle> _processCache;
        /// <summary>
        /// Overwritten on every search; before the first search it holds the default rectangle.
        /// </summary>
        private Rectangle _cachedBounds;
        private readonly IWindowManager _windowManager;

        public Win32ProcessLocator(ITimestamper timestamper, IWindowManager windowManager)
        {
            _windowManager = windowManager;
            _processCache = new LazyCache<IDictionary<string, List<ulong>>, Rectangle>(200.0d, timestamper, bounds => FindProcessesInternal(bounds), CompareBounds);
        }

        public IDictionary<string, List<ulong>> FindProcesses(double x, double y, double width, double height)
        {
            return FindProcessesInternal(new Rectangle(x, y, width, height));
        }

        private IDictionary<string, List<ulong>> FindProcessesInternal(Rectangle bounds)
        {
            var handles = _windowManager.GetHwndsWithinRectangle(bounds);
            _cachedBounds = bounds;
            var retVal = new Dictionary<string, List<ulong>>();
            foreach (var handle in handles)
            {
                // Zero handles are skipped so they never appear in any process list.
                if (handle == 0) { continue; }

                string processId;
                if (IsVirtualWindow(handle))
                {
                    processId = "virtualWindowProcessId";
                }
                else
                {
                    processId = _windowManager.GetProcessIdFromWindow((IntPtr)(int)handle).ToString();
                }

                var thisProcessHandles = retVal.GetValue(processId, () => new List<ulong>());
                // A handle listed twice is recorded once per process.
                if (!thisProcessHandles.Contains(handle))
                {
                    thisProcessHandles.Add(handle);
                }
            }

            return retVal;
        }

        public IEnumerable<WindowInfoMgd2> CachedWindows
        {
            get
            {
                return _windowManager.GetWindowInfosWithinRectangle(_cachedBounds, out var foreground);
            }
        }

        /// <summary>
        /// True when bounds2 lies inside bounds1 grown by Inflate(100, 100); bounds1 is a copy, so
        /// the caller's rectangle isn't changed.
        /// </summary>
        private bool CompareBounds(Rectangle bounds1, Rectangle bounds2)
        {
            bounds1.Inflate(100, 100);
            return bounds1.Contains(bounds2);
        }

        private bool IsVirtualWindow(ulong windowId)
        {
            // A handle counts as virtual when any of its upper 32 bits is set, for example
            // 0x100000005 is virtual and 0x10005 is not.
            return (windowId & 0xFFFFFFFF00000000UL) != 0;
        }
    }
}
