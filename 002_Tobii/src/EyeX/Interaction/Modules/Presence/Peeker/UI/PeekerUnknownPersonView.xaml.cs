/*
 * Loads the markup-defined content of this user control through InitializeComponent.
 */
using System.Windows.Controls;

namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI
{
    public partial class PeekerUnknownPersonView : UserControl
    {
        public PeekerUnknownPersonView()
        {
            InitializeComponent();
        }
    }
}
