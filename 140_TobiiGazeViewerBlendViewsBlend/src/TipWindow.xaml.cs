/*
 * Tip window code-behind that only loads its XAML layout.
 */
namespace Tobii.GazeViewer.BlendViews.Blend
{
    public partial class TipWindow
    {
        public TipWindow()
        {
            InitializeComponent();
        }
    }
}
