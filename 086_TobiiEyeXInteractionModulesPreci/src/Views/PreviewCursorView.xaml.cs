/*
 * Code-behind for a WPF preview cursor view that also holds a settable screen information value.
 */
namespace Tobii.EyeX.Interaction.Modules.PrecisionTouchpad.Views
{
    using System.Windows;

    using Tobii.Tech.NETCommon.Displays;

    public partial class PreviewCursorView
    {
        private ScreenInformation _screenInformation;

        public ScreenInformation ScreenInfo
        {
            get => _screenInformation;
            set => _screenInformation = value;
        }
        
        public PreviewCursorView()
        {
            // Builds the elements declared in this view's XAML.
            InitializeComponent();
        }
    }
}
