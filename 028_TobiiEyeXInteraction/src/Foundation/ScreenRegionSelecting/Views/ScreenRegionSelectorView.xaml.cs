using Tobii.EyeX.Interaction.Core.Views;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Foundation.ScreenRegionSelecting.Views
{
    public partial class ScreenRegionSelectorView
    {
        /// <summary>
        /// The base overlay window is always created full-screen.
        /// </summary>
        public ScreenRegionSelectorView(IEyeTrackingScreenProvider screenManager) : base(screenManager, isFullScreen: true)
        {
            InitializeComponent();
        }
    }
}
