namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen.UI
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Interaction logic for DimOverlayWindow.xaml
    /// </summary>
    public partial class DimOverlayWindow : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DimOverlayWindow"/> class.
        /// </summary>
        public DimOverlayWindow()
        {
            // Loads the XAML markup. Named elements are unavailable until this has run.
            this.InitializeComponent();
        }
    }
}
