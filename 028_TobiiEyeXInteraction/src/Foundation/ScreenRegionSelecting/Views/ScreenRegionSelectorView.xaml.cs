using Tobii.EyeX.Common;
using Tobii.EyeX.Interaction.Core.Views;

namespace Tobii.EyeX.Interaction.Foundation.ScreenRegionSelecting.Views
{
    public partial class ScreenRegionSelectorView
    {
        /// <summary>
        /// The base overlay window is always created with isDebug set to true.
        /// </summary>
        public ScreenRegionSelectorView(IEyeTrackingScreenProvider screenManager) : base(screenManager, isDebug: true)
        {
            InitializeComponent();
        }
    }
}
