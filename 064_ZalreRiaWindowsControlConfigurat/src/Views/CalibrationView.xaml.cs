namespace ZalreRia.WindowsControl.ConfigurationGuide.Views
{
  using System.Windows.Controls;

  public partial class CalibrationView : UserControl
  {
    /// <summary>
    /// Calibration page: the calibration runs on the EyeAssist server; its data context is supplied by the window view model.
    /// </summary>
    public CalibrationView()
    {
      InitializeComponent();
    }
  }
}
