/*
 * Exposes the settable visibility and image source of a WPF image element.
 */
using System.Windows;
using System.Windows.Media;

namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI
{
    public interface IImage
    {
        Visibility Visibility { get; set; }
        ImageSource Source { get; set; }
    }
}
