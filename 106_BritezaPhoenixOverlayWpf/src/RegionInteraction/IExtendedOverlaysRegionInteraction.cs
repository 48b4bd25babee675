/*
 * Adds an observable collection of region controls to region interaction, letting WPF bindings
 * track regions as they are added or removed.
 */
using System.Collections.ObjectModel;
using Briteza.Overlays.Player.Models.Region;
using Briteza.Phoenix.Overlay.Wpf.Views;

namespace Briteza.Phoenix.Overlay.Wpf.RegionInteraction
{
    public interface IExtendedOverlaysRegionInteraction : IOverlaysRegionInteraction
    {
        ObservableCollection<OverlaysRegionControl> Regions { get; }
    }
}
