namespace Tobii.EyeX.Interaction.Core.ScreenRegionSelecting.Views
{
  using EyeX.Common;
  using Core.Views;

  public partial class ScreenRegionSelectorView : MoveWindowOverlayWindow
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ScreenRegionSelectorView" /> class.
    /// </summary>
    /// <param name="screenManager">The screen manager.</param>
    public ScreenRegionSelectorView(IEyeTrackingScreenProvider screenManager) : base(screenManager, true)
    {
      InitializeComponent();
    }
  }
}
