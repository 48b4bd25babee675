using Briteza.Overlays.Core.Models;
using Briteza.Overlays.Core.Models.Types;

namespace Briteza.Overlays.Player.Models.Region
{
    /// <summary>
    /// Describes a region which has a specified central position, area, user interface information, and trigger information.
    /// </summary>
    public class OverlaysRegion : NotifyPropertyChangedBase
    {
        private Rectangle _area;
        private OverlaysRegionConfig _regionConfig;
        private OverlaysRegionUserInterface _userInterface;

        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        /// <param name="area">The area.</param>
        /// <param name="regionConfig">The region configuration information.</param>
        /// <param name="userInterface">The user interface information.</param>
        public OverlaysRegion(Rectangle area, OverlaysRegionConfig regionConfig = null, OverlaysRegionUserInterface userInterface = null)
        {
            Area = area;
            // Missing config or UI data is replaced with defaults, so neither property is null
            // after construction.
            RegionConfig = regionConfig ?? new OverlaysRegionConfig();
            UserInterface = userInterface ?? new OverlaysRegionUserInterface();
        }

        /// <summary>
        /// Defines the area represented by this region.
        /// </summary>
        public Rectangle Area
        {
            get => _area;
            set
            {
                _area = value;
                // Raised on every set, even when the value does not change.
                RaisePropertyChanged(nameof(Area));
            }
        }

        /// <summary>
        /// Defines the configuration information used by this region.
        /// </summary>
        public OverlaysRegionConfig RegionConfig
        {
            get => _regionConfig;
            set
            {
                _regionConfig = value;
                RaisePropertyChanged(nameof(RegionConfig));
            }
        }

        /// <summary>
        /// Defines the user interface information for this region.
        /// </summary>
        public OverlaysRegionUserInterface UserInterface
        {
            get => _userInterface;
            set
            {
                _userInterface = value;
                RaisePropertyChanged(nameof(UserInterface));
            }
        }
    }
}
