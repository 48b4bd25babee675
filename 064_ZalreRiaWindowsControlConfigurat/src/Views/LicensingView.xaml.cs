namespace ZalreRia.WindowsControl.ConfigurationGuide.Views
{
  using System.Windows.Controls;

  public partial class LicensingView : UserControl
  {
    /// <summary>
    /// Shown behind the licence window; its data context is supplied by the window view model.
    /// </summary>
    public LicensingView()
    {
      InitializeComponent();
    }
  }
}
