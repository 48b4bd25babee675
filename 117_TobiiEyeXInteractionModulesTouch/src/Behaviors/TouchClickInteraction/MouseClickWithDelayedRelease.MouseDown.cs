using System.Windows.Input;
using Tobii.EyeX.Interaction.Core.Utils;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors.TouchClickInteraction
{
    public partial class MouseClickWithDelayedRelease
    {
        /// <summary>
        /// A press of the mouse while the release is still pending releases the held button at once.
        /// </summary>
        private void OnMouseDown(object sender, Tobii.Tech.NETCommon.Input.EventArguments.MouseButtonEventArgs e)
        {
            if (TryStop())
            {
                InputHelper.MouseButtonAction(MouseButton.Left, InputHelper.MouseAction.Release);
            }
        }
    }
}
