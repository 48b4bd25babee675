/*
 * A display device that groups screens, with its bounds, identifiers and a duplicated flag;
 * screens are added through AddMonitor and listed by DisplayMonitors.
 */
using System.Collections.Generic;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.Common.DisplayUtils
{
    public interface IDisplayDevice
    {
        string PresentationName { get; }

        string DisplayDeviceId { get; }

        bool IsDuplicated { get; }

        Rectangle Bounds { get; }

        IEnumerable<IScreen> DisplayMonitors { get; }

        void AddMonitor(IScreen monitor);
    }
}
