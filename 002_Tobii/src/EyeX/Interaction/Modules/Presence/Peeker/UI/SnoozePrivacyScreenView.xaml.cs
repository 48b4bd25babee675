/*
 * Code-behind for a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI
{
    public partial class SnoozePrivacyScreenView : UserControl
    {
        public SnoozePrivacyScreenView()
        {
            InitializeComponent();
        }
    }
}
