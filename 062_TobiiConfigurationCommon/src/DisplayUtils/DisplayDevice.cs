/*
 * Groups the monitors that share one display device and keeps the device id, the bounds of the
 * most recent monitor added and a label built from the monitors' indexes. AddMonitor is the only
 * way this state changes after construction.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.Common.DisplayUtils
{
    public class DisplayDevice : IDisplayDevice
    {
        private readonly List<IScreen> _monitors;

        public DisplayDevice(string displayDeviceId)
        {
            DisplayDeviceId = displayDeviceId;
            PresentationName = string.Empty;
            _monitors = new List<IScreen>();
            Bounds = new Rectangle();
        }

        public string DisplayDeviceId { get; private set; }

        /// <summary>
        /// True once two or more monitors have been added.
        /// </summary>
        public bool IsDuplicated => DisplayMonitors.Count() > 1;

        public Rectangle Bounds { get; private set; }

        public string PresentationName { get; private set; }

        public IEnumerable<IScreen> DisplayMonitors => _monitors;

        public void AddMonitor(IScreen monitor)
        {
            _monitors.Add(monitor);
            // Each call overwrites Bounds, so it holds the last added monitor's bounds, not their
            // union.
            Bounds = monitor.Bounds;

            if (!string.IsNullOrEmpty(PresentationName))
            {
                PresentationName += " | ";
            }
            // Labels are one-based, so adding MonitorIndex 0 and then 2 gives "1 | 3".
            PresentationName += monitor.MonitorIndex + 1;
        }

    }
}
