namespace Briteza.Overlays.Core.Models.Overlays.Regions.Triggers
{
    /// <summary>
    /// When a region's command runs; <see cref="DwellTime"/> (ms) overrides the default dwell when set.
    /// </summary>
    public class Trigger
    {
        public TriggerType Type { get; set; }
        public int? DwellTime { get; set; }
    }
}
