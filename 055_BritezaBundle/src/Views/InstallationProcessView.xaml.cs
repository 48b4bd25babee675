/*
 * Code-behind for a view whose constructor only loads its XAML-defined markup.
 */
using System.Windows.Controls;

namespace Briteza.Bundle.Views
{
    public partial class InstallationProcessView : UserControl
    {
        #region Constructors

        public InstallationProcessView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
