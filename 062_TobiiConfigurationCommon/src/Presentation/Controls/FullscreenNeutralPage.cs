using System.Windows.Controls;

namespace Tobii.Configuration.Common.Presentation.Controls
{
    /// <summary>
    /// A full-screen page with a plain background and no pattern.
    /// </summary>
    public class FullscreenNeutralPage : ContentControl
    {
    }
}
