namespace ZalreRia.WindowsControl.ConfigurationGuide.Views
{
  using System.Windows.Controls;

  public partial class WelcomeView : UserControl
  {
    /// <summary>
    /// Start page of the guide: trial, purchase or on to licensing; its data context is supplied by the window view model.
    /// </summary>
    public WelcomeView()
    {
      InitializeComponent();
    }
  }
}
