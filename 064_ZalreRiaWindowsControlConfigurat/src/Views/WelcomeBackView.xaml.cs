/*
 * Code-behind for WelcomeBackView that only loads its XAML-defined content.
 */
namespace ZalreRia.WindowsControl.ConfigurationGuide.Views
{
  using System.Windows.Controls;

  public partial class WelcomeBackView : UserControl
  {
    public WelcomeBackView()
    {
      InitializeComponent();
    }
  }
}
