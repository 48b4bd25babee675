/*
 * Queries the display setup: physical monitor count, duplication, WMI brightness support and
 * active monitors as strings. It also signals configuration changes.
 */
using System;
using System.Collections.Generic;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public interface IGetDisplayConfigurationStrategy
    {
        event EventHandler DisplayConfigurationChanged;
        int GetNumberOfPhysicalMonitors();
        bool IsDisplayDuplicated();
        bool AnyActiveMonitorSupportsWmiBrightness();
        List<string> GetActiveMonitors();
      }
}
