/*
 * Visualization window code-behind that only loads its XAML layout.
 */
namespace Tobii.GazeViewer.BlendViews.Blend
{
    public partial class VisualizationWindowView
    {
        public VisualizationWindowView()
        {
            InitializeComponent();
        }
    }
}
