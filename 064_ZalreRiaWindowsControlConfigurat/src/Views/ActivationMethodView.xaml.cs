namespace ZalreRia.WindowsControl.ConfigurationGuide.Views
{
  using System.Windows.Controls;

  public partial class ActivationMethodView : UserControl
  {
    /// <summary>
    /// Choice of the activation method; its data context is supplied by the window view model.
    /// </summary>
    public ActivationMethodView()
    {
      InitializeComponent();
    }
  }
}
