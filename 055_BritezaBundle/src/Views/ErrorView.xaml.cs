/*
 * Code-behind for a view whose constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Briteza.Bundle.Views
{
    public partial class ErrorView : UserControl
    {
        #region Constructors

        public ErrorView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
