/*
 * Code-behind for a view whose constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Briteza.Bundle.Views
{
    public partial class FinishView : UserControl
    {
        #region Constructors

        public FinishView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
