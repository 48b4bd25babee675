/*
 * Code-behind that only loads the control's XAML markup.
 */
using System.Windows.Controls;

namespace Briteza.Bundle.Views.Calibration
{
	public partial class CalibrationView : UserControl
	{
		public CalibrationView()
		{
			InitializeComponent();
		}
	}
}
