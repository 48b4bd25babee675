/*
 * Button that calls Activate on every click, executing the stored activation command.
 */
using System.Windows;

namespace Briteza.Bundle.Views.Controls.Buttons
{
	public partial class RadialButton
	{
		public RadialButton()
		{
			InitializeComponent();
			Click += OnClick;
		}

		private void OnClick(object sender, RoutedEventArgs e)
		{
			Activate();
		}
	}
}
