/*
 * Code-behind that loads this control's XAML content on construction, with no other logic.
 */
using System.Windows.Controls;

namespace Tobii.EyeX.Interaction.Core.Views
{
    public partial class DefaultHighlightView : UserControl
    {
        public DefaultHighlightView()
        {
            InitializeComponent();
        }
    }
}
