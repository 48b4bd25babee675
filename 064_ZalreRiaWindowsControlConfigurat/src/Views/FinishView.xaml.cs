namespace ZalreRia.WindowsControl.ConfigurationGuide.Views
{
  using System.Windows.Controls;

  public partial class FinishView : UserControl
  {
    /// <summary>
    /// Last page of the guide; its data context is supplied by the window view model.
    /// </summary>
    public FinishView()
    {
      InitializeComponent();
    }
  }
}
