/*
 * Contracts for finding monitors that can be dimmed and for reading, setting and restoring each
 * one's brightness, remembering the level it had before dimming.
 */
using System.Collections.Generic;

namespace Tobii.JalmeTro.Interaction.Modules.Presence.DimScreen
{
    public interface IDimmableMonitorProvider
    {
        List<IDimmableMonitor> GetActiveDimmableMonitors();
    }

    public interface IDimmableMonitor
    {
        DimType DimType { get; }
        string MonitorInstanceId { get; }
        byte BrightnessBeforeDim { get; set; }
        byte GetCurrentBrightness();
        void SetBrightness(byte brightness, uint delay = 0);
        void RestoreBrightness();
    }
}
