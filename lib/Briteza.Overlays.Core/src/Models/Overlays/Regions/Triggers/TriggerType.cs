namespace Briteza.Overlays.Core.Models.Overlays.Regions.Triggers
{
    public enum TriggerType
    {
        /// <summary>The command runs when the region is activated.</summary>
        None,
        /// <summary>The command runs when the region gets gaze focus.</summary>
        Focus,
        /// <summary>The input is held while the region has gaze focus.</summary>
        Hold,
        /// <summary>The region activates as soon as it is looked at.</summary>
        DirectlyAtRegion,
        /// <summary>The region activates at once, without dwell.</summary>
        Switch,
    }
}
