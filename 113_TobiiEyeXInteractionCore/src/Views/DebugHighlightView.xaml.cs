/*
 * Code-behind that only loads the control's XAML-defined content when the control is constructed.
 */
using System.Windows.Controls;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Views
{
    public partial class DebugHighlightView : UserControl
    {
        public DebugHighlightView()
        {
            InitializeComponent();
        }
    }
}
