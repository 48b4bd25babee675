/*
 * Code-behind for the world-model view; it forwards mouse presses on the point-cache image to the
 * WorldModelViewModel in its DataContext.
 */
using Tobii.EyeX.Diagnostics.Application.ViewModels;
using System.Windows.Controls;
using System.Windows.Input;

namespace Tobii.EyeX.Diagnostics
{
    public partial class WorldModelView : UserControl
    {
        public WorldModelView()
        {
            InitializeComponent();
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A null DataContext or one of another type makes the press a no-op.
            var viewModel = DataContext as WorldModelViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.PointCacheImageMouseDown(sender, e);
        }
    }
}
