namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen.UI
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for DimOverlayWindow.xaml
    /// </summary>
	public partial class DimOverlayWindow : Window
	{
        /// <summary>
        /// The markup defines no content, so the window is empty.
        /// </summary>
        public DimOverlayWindow()
		{
			InitializeComponent();
		}
    }
}
